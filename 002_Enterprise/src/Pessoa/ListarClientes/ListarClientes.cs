/*
 * Lists the clients that match optional filters. It validates the input, builds a SQL SELECT from
 * the filters that are present, runs it on a new SQL Server connection and wraps the rows in an
 * operation result. Executar runs the validation pipeline first and calls _ContinuarAposValidacoes
 * only when validation passes; that method builds the SQL text and then reads the rows. The SQL
 * builder and _AdicionarParametros must test the same text fields in the same way, because every @
 * placeholder added to the query needs a matching command parameter. Numeric filters are written
 * into the SQL text as integers rather than passed as parameters.
 */
namespace Enterprise.UseCases.Pessoa
{
    using Enterprise.DB;
    using Enterprise.Oids;
    using Enterprise.Validacoes;
    using Microsoft.Data.SqlClient;
    using Microsoft.EntityFrameworkCore;
    using System.Collections.Generic;
    using System.Linq;

    public class ListarClientes
    {
        public ResultadoOperacao<ListarClientesOutPut> Executar(ClienteInput input, EnterpriseDBContext dbContext)
        {
            // A null input becomes an empty record, which then fails the UsuarioOid check, so the
            // caller gets an error result instead of an exception.
            input ??= new ClienteInput();

            ResultadoValidacao<ClienteInput> resultadoValidacao = _ExecutarValidacoes(input, dbContext);

            // On failure, Resultado is null and the validation message is substituted for
            // "%mensagem" in the text for code E000A.
            return resultadoValidacao.DadosValidos ?
                _ContinuarAposValidacoes(input, dbContext) :
                new ResultadoOperacao<ListarClientesOutPut>
                {
                    Resultado = null,
                    Status = StatusOperacao.ERRO,
                    Erro = new ErroSistema
                    {
                        CodigoErro = "E000A",
                        Mensagem = new Erros.ObterMensagemErro().Executar("E000A", new Dictionary<string, string>
                        {
                            { "%mensagem", resultadoValidacao.Mensagem }
                        })
                    }
                };
        }



        /// <summary>
        /// Requires a user oid above zero and at least one filter. A text filter counts when it is
        /// non-empty; ClienteOid and SegmentoOid count only when they are greater than 7. A given
        /// periodicity must be exactly one of the three listed names.
        /// </summary>
        public ResultadoValidacao<ClienteInput> _ExecutarValidacoes(ClienteInput input, EnterpriseDBContext dbContext)
        {
            List<string> periodos = new List<string> { "Semanal", "Quinzenal", "Mensal" };
            return new PipelineValidacoes<ClienteInput>(input)
               .Adicionar(p => p.UsuarioOid > 0, "O usuário deve ser informado.")
               .Adicionar(p =>
                !string.IsNullOrEmpty(p.Codigo) ||
                p.ClienteOid > 7 ||
                !string.IsNullOrEmpty(p.Nome) ||
                !string.IsNullOrEmpty(p.Periodicidade) ||
                !string.IsNullOrEmpty(p.Identificador) ||
                p.SegmentoOid > 7, "Informe ao menos 1 dos filtros")
               .Adicionar(p => string.IsNullOrEmpty(p.Periodicidade) || periodos.Contains(p.Periodicidade), "Periodicidade inválida")
               .Executar();
        }


        private ResultadoOperacao<ListarClientesOutPut> _ContinuarAposValidacoes(ClienteInput input, EnterpriseDBContext dbContext)
        {
            string sql = _ObterExpressaoSql(input);

            // The rows are sorted by Nome again in memory with the default string comparer, after
            // the SQL ORDER BY.
            List<ClienteOutput> clientes = _ObterNoBanco(sql, input, dbContext).OrderBy(f => f.Nome).ToList();


            return new ResultadoOperacao<ListarClientesOutPut>
            {
                Resultado = new ListarClientesOutPut { Clientes = clientes },
                Erro = null,
                Status = StatusOperacao.SUCESSO
            };

        }

        private List<ClienteOutput> _ObterNoBanco(string sql, ClienteInput input, EnterpriseDBContext dbContext)
        {

            // A separate connection is opened from the context's connection string and disposed at
            // the end of the block. It is not the context's own connection.
            using (var connection = new SqlConnection(dbContext.Database.GetDbConnection().ConnectionString))
            {
                connection.Open();

                using (var command = new SqlCommand(sql, connection))
                {
                    _AdicionarParametros(command, input);

                    using (var reader = command.ExecuteReader())
                    {
                        var itens = new List<ClienteOutput>();

                        while (reader.Read())
                        {
                            // Columns that hold database NULL become an empty string, or 0 for
                            // OID, so a ClienteOutput never holds a DBNull.
                            string nome = reader["NOME"] is System.DBNull ? "" : (string)reader["NOME"];
                            string codigo = reader["CODIGO"] is System.DBNull ? "" : (string)reader["CODIGO"];
                            int oid = reader["OID"] is System.DBNull ? 0 : (int)reader["OID"];
                            string identificador = reader["IDENTIFICADOR"] is System.DBNull ? "" : (string)reader["IDENTIFICADOR"];

                            itens.Add(new ClienteOutput { Nome = nome, Codigo = codigo, Oid = oid , Identificador = identificador});
                        }

                        return itens;

                    }
                }
            }

        }

        /// <summary>
        /// Adds parameters only for non-empty text filters, using the same tests that
        /// _ObterExpressaoSql uses to add the matching placeholders.
        /// </summary>
        private void _AdicionarParametros(SqlCommand command, ClienteInput input)
        {
            if (!string.IsNullOrEmpty(input.Codigo))
                command.Parameters.AddWithValue("@codigo", input.Codigo);
            if (!string.IsNullOrEmpty(input.Nome))
                command.Parameters.AddWithValue("@nome", input.Nome);
            if (!string.IsNullOrEmpty(input.Identificador))
                command.Parameters.AddWithValue("@identificador", input.Identificador);
        }

        private string _ObterExpressaoSql(ClienteInput input)
        {
            string sql = _ObterSqlConsultaBase(input);

            // A numeric filter is skipped only when it is 0, so any other value, including one not
            // above 7, still adds a condition.
            sql += input.ClienteOid == 0 ? "" : _ObterSqlConsultaPorOid(input);
            sql += string.IsNullOrEmpty(input.Codigo) ? "" : _ObterSqlConsultaPorCodigo(input);
            sql += string.IsNullOrEmpty(input.Nome) ? "" : _ObterSqlConsultaPorNome(input);
            sql += string.IsNullOrEmpty(input.Identificador) ? "" : _ObterSqlConsultaPorIdentificador(input);
            sql += string.IsNullOrEmpty(input.Periodicidade) ? "" : _ObterSqlConsultaPorPeriodicidade(input);
            sql += input.SegmentoOid == 0 ? "" : _ObterSqlConsultaPorSegmento(input);

            sql += " ORDER BY NOME";

            return sql;
        }

        /// <summary>
        /// Picks people whose CID is the physical or legal person class and who are linked in
        /// CLASSIFICACAO under the client category. The trailing "WHERE 1=1" lets every filter
        /// start with AND.
        /// </summary>
        private string _ObterSqlConsultaBase(ClienteInput input)
        {
            return $@"SELECT A.OID, A.CODIGO, A.NOME, A.IDENTIFICADOR
                FROM CLASSIFICACAO B
                INNER JOIN PESSOA_R A ON A.CID IN (
                    {Oid.Classificacao.Pessoa.FISICA},{Oid.Classificacao.Pessoa.JURIDICA}
                ) AND A.OID = B.RITEM AND B.RCATEGORIA = {Oid.Classificacao.CLIENTE}
        WHERE 1=1 ";
        }

        private string _ObterSqlConsultaPorCodigo(ClienteInput input)
        {
            return " AND A.CODIGO = @codigo";
        }

        private string _ObterSqlConsultaPorOid(ClienteInput input)
        {
            // Interpolating an int puts only digits, with an optional minus sign, into the SQL
            // text.
            return $" AND A.OID = {input.ClienteOid}";
        }

        private string _ObterSqlConsultaPorNome(ClienteInput input)
        {
            // This is a prefix match: '%' is appended to the parameter value inside SQL.
            return " AND A.NOME LIKE @nome + '%' ";
        }

        private string _ObterSqlConsultaPorIdentificador(ClienteInput input)
        {
            return " AND A.IDENTIFICADOR LIKE @identificador + '%' ";
        }

        private string _ObterSqlConsultaPorPeriodicidade(ClienteInput input)
        {
            // Maps the validated period name to a fixed NVALOR. The 0 branch is reached only by
            // names that validation rejects.
            return $@" AND  A.OID IN
            (SELECT RITEM FROM ADITIVO WHERE RDEFINICAO = {Oid.DadoAdicional.ACERTO_CONTA_CORRENTE} AND 
            NVALOR = {
                input.Periodicidade switch
                {
                    "Mensal" => 1027,
                    "Quinzenal" => 1028,
                    "Semanal" => 1029,
                    _ => 0
                }
            })";
        }

        private string _ObterSqlConsultaPorSegmento(ClienteInput input)
        {
            // Keeps people who have an ADITIVO row for the segment definition whose NVALOR equals
            // SegmentoOid.
            return $@" AND A.OID IN 
        (
            SELECT RITEM FROM ADITIVO WHERE RDEFINICAO = {Oid.DadoAdicional.SEGMENTO} AND NVALOR = {input.SegmentoOid}
        ) ";
        }
    }
}
