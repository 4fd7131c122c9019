/*
 * Reads five fixed DADOADICIONAL entries, together with the value each one has in ADITIVO for one
 * category. Executar first checks that OidCategoriaTintometrico is at least 7.
 * _ContinuarAposValidacoes then calls _ListarDadosConexao, which runs a parameterised SQL query on
 * its own SqlConnection built from the EF context's connection string and maps each row to
 * DadosConexaoOutputItem. Invalid input returns ERRO with code E000A, and valid input returns
 * SUCESSO with the list. Exceptions from the query or the row casts are turned into a result by
 * ObterResultadoOperacaoParaExcecao.
 */
using Enterprise.Models;
using Enterprise.Utils;
using Enterprise.Validacoes;
using Enterprise.DB;

using Microsoft.EntityFrameworkCore;
using Microsoft.Data.SqlClient;


namespace Enterprise.UseCases.Tintometrico
{
    //Classe principal, que recebe os dados iniciais da execução
    public class ObterDadosConexaoBancoExterno    {
        //Entrada de dados já tratada
        public ResultadoOperacao<DadosConexaoOutput> Executar
        (int OidCategoriaTintometrico, EnterpriseDBContext dbContext)
        {
            try
            {
                //Primeiro passo, executar as validações
                var resValidacao = _ExecutarValidacoes(OidCategoriaTintometrico); 

                //Prepara o resultado conforme o resultado da validação
                ResultadoOperacao<DadosConexaoOutput> res;

                if (resValidacao.DadosValidos)
                {
                    //Dados de entrada válidos
                    res = _ContinuarAposValidacoes(OidCategoriaTintometrico, dbContext);
                }
                else
                {
                    //Dados de entrada inválidos
                    res = new ResultadoOperacao<DadosConexaoOutput>();
                    res.Resultado = null;
                    res.Status = StatusOperacao.ERRO;

                    res.Erro = new ErroSistema
                    {
                        CodigoErro = "E000A",
                        Mensagem = new Erros.ObterMensagemErro().Executar("E000A", new Dictionary<string, string>{ {"%mensagem", resValidacao.Mensagem}})
                    };
                }

                return res;
            }
            //Se ocorreu alguma exceção durante a operação, tratá-la aqui
            catch (Exception oErro)
            {
                return ObterResultadoOperacaoParaExcecao<DadosConexaoOutput>.Obter(oErro);
            }
        }

        //Etapa de validações
        public ResultadoValidacao<string> _ExecutarValidacoes
        (int OidCategoriaTintometrico)
        {
            // Only the lower bound is checked. Any value of 7 or more passes, even when no ADITIVO
            // row refers to it; in that case the query still returns the DADOADICIONAL rows, each
            // with an empty value.
            return
            new PipelineValidacoes<string>(null) 
                .Adicionar(_ => OidCategoriaTintometrico >= 7, "Oid Categoria Tintométrico deve ser informado")
                .Executar();
        }

        //Se a entrada de dados for válida, continuar a operação
        public ResultadoOperacao<DadosConexaoOutput> _ContinuarAposValidacoes
        (int OidCategoriaTintometrico, EnterpriseDBContext dbContext)
        {
            var DadosConexao = new List<DadosConexaoOutputItem>();
            
            //Acessa o banco e obtém as informações
            DadosConexao = _ListarDadosConexao(OidCategoriaTintometrico, dbContext);

            return new ResultadoOperacao<DadosConexaoOutput>
            {
                Resultado = new DadosConexaoOutput
                {
                    DadosConexao = DadosConexao
                },
                Erro = null,
                Status = StatusOperacao.SUCESSO

            };
        }

        //Lista com todos os registros dos dados adicionais a nível de Aditivos
        public List<DadosConexaoOutputItem> _ListarDadosConexao
        (int OidCategoriaTintometrico, EnterpriseDBContext dbContext)
        {
            // A separate ADO.NET connection is opened from the context's connection string, so
            // this query runs outside the connection EF manages. The using blocks close the
            // connection even when a cast below throws.
            using (SqlConnection connection = new SqlConnection(dbContext.Database.GetDbConnection().ConnectionString))
            {
                connection.Open();

                // The LEFT JOIN keeps every selected DADOADICIONAL row even when the category has
                // no matching ADITIVO, and COALESCE then yields an empty string so the string cast
                // below never meets DBNull for that column. If several ADITIVO rows match one
                // definition, that definition appears once per match. The RITEM and OID filters
                // are fixed in the SQL text, not parameters.
                string cmd = @"
                   SELECT D.OID OIDDADOADICIONAL, D.VALOR DESCRICAO, COALESCE(A.SVALOR,'') VALORDADOADICIONAL		
                     FROM DADOADICIONAL D
                     LEFT JOIN ADITIVO A ON D.OID = A.RDEFINICAO AND A.RITEM = @OidCategoriaTintometrico
                    WHERE D.RITEM = 31779 
                      AND D.OID IN (40990, 40991, 40992, 40993, 40994)
                    ORDER BY D.OID ";

                using (SqlCommand command = new SqlCommand(cmd, connection))
                {
                    // The category is bound as a parameter instead of being concatenated into the
                    // SQL. AddWithValue infers the SQL type from the int argument.
                    command.Parameters.AddWithValue("@OidCategoriaTintometrico", OidCategoriaTintometrico);

                    using (SqlDataReader dataReader = command.ExecuteReader())
                    {
                        //Monta a saída, com o resultado da consulta
                        var DadosConexao = new List<DadosConexaoOutputItem>();

                        // Rows arrive ordered by D.OID, and the list keeps that order.
                        while (dataReader.Read())
                        {
                            // The direct casts require OIDDADOADICIONAL to be an int column and
                            // DESCRICAO to be non-null. A DBNull or a different type throws
                            // InvalidCastException, which the catch in Executar converts into an
                            // error result.
                            DadosConexaoOutputItem Conexao = new()
                            {
                                OidDadoAdicional = (int)dataReader["OIDDADOADICIONAL"],
                                Descricao = (string)dataReader["DESCRICAO"],
                                ValorDadoAdicional = (string)dataReader["VALORDADOADICIONAL"]
                            };

                            DadosConexao.Add(Conexao);     
                        }
                        
                        // Returning from inside the nested using blocks still disposes the reader,
                        // then the command, then the connection.
                        return DadosConexao; 
                    }
                }
            };
        }   
    }
    //Saída em JSON - Dados adicionais de conexão
    public record DadosConexaoOutput
    {
        /// <summary>
        /// Has no initializer, but the success path always assigns the list from
        /// _ListarDadosConexao, which may be empty.
        /// </summary>
        public List<DadosConexaoOutputItem> DadosConexao {get; set;}
    }
    public record DadosConexaoOutputItem
    {
        public int OidDadoAdicional {get; set;}
        public string? Descricao { get; set; }
        /// <summary>
        /// Holds an empty string, not null, when the category has no ADITIVO value for that entry.
        /// </summary>
        public string? ValorDadoAdicional { get; set; }
    }    
}
