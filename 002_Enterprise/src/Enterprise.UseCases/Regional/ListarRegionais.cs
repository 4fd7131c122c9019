/*
 * Lists regional categories of the purchasing kind, the sales kind, or both, as selected by two
 * flags. Executar replaces a null input with an all-false filter and runs a validation pipeline
 * that requires at least one flag. It then returns either error E000A carrying the validation
 * message, or the result of a raw SQL query. The query runs on a separate SqlConnection opened
 * from the EF context's connection string, so EF tracking is not involved. Any exception is
 * converted into an error result.
 */
using Enterprise.DB;
using Enterprise.UseCases.Erros;
using Enterprise.Utils;
using Enterprise.Validacoes;
using Microsoft.Data.SqlClient;
using Microsoft.EntityFrameworkCore;
using System.Collections.Generic;
using System;
using Enterprise.Oids;
using System.Linq;

namespace Enterprise.UseCases.Regional
{
    public record ListarRegionaisOutput
    {
        public List<ListarRegionalOutput> Regionais { get; set; }
    }

    public record ListarRegionaisInput
    {
        public bool ListarRegionaisCompras { get; set; }
        public bool ListarRegionaisVendas { get; set; }
    }

    public record ListarRegionalOutput
    {
        public string Nome { get; set; }
        public int RegionalOid { get; set; }
        public string TipoRegional { get; set; }
    }

    public class ListarRegionais
    {
        public ResultadoOperacao<ListarRegionaisOutput> Executar(ListarRegionaisInput filtros, EnterpriseDBContext dbContext)
        {
            try
            {
                // A null input becomes an all-false filter, so it fails validation with a message
                // instead of throwing.
                filtros ??= new ListarRegionaisInput();

                var resultadoValidacao = _ExecutarValidacoes(filtros, dbContext);

                // The E000A message is built by substituting the %mensagem placeholder with the
                // validation pipeline's message.
                var resultado = resultadoValidacao.DadosValidos ?
                    _ContinuarAposValidacoes(filtros, dbContext) :
                    new ResultadoOperacao<ListarRegionaisOutput>
                    {
                        Resultado = null,
                        Status = StatusOperacao.ERRO,
                        Erro = new ErroSistema
                        {
                            CodigoErro = "E000A",
                            Mensagem = new ObterMensagemErro().Executar("E000A", new Dictionary<string, string> { { "%mensagem", resultadoValidacao.Mensagem } })
                        }
                    };

                return resultado;
            }
            catch(Exception ex)
            {
                return ObterResultadoOperacaoParaExcecao<ListarRegionaisOutput>.Obter(ex);
            }
        }

        /// <summary>
        /// This is the only rule: it passes when either flag is true.
        /// </summary>
        public ResultadoValidacao<ListarRegionaisInput> _ExecutarValidacoes(ListarRegionaisInput filtros, EnterpriseDBContext dbContext)
        {
            var pipeline = new PipelineValidacoes<ListarRegionaisInput>(filtros)
                .Adicionar(
                _ => filtros.ListarRegionaisCompras || filtros.ListarRegionaisVendas, 
                _ => "É obrigatório informar pelo menos um dos filtros da listagem.");
            
            return pipeline.Executar();
        }

        private ResultadoOperacao<ListarRegionaisOutput> _ContinuarAposValidacoes(ListarRegionaisInput filtros, EnterpriseDBContext dbContext)
        {
            // The log is keyed by the current method's name and is configured to reject null and
            // empty values.
            var objLog = new Enterprise.Logging.Log(
                System.Reflection.MethodBase.GetCurrentMethod().Name,
                permitirValoresNulos : false, 
                permitirValoresVazios: false);

            // The connection string is reused to open a separate connection, and the using block
            // closes it.
            var dbConnectionString = dbContext.Database.GetDbConnection().ConnectionString;
            using (SqlConnection connection = new SqlConnection(dbConnectionString))
            {
                connection.Open();

                // Because validation requires at least one flag, this list is never empty, so the
                // IN clause always has a value. With both flags set, the two Oids are joined as
                // "a,b".
                var listaOidsCategoriasDeRegionais = new List<int>();
                if (filtros.ListarRegionaisCompras) listaOidsCategoriasDeRegionais.Add(Oid.Categoria.REGIONAL_COMPRAS);
                if (filtros.ListarRegionaisVendas) listaOidsCategoriasDeRegionais.Add(Oid.Categoria.REGIONAL_VENDAS);

                // Rows whose rSuper is 26520 are labelled 'Compras' and all others 'Vendas'.
                // Categories are matched through rSub = Ca.Oid and sorted by Nome.
                var query =
                    "SELECT CASE WHEN De.rSuper = 26520 THEN 'Compras' ELSE 'Vendas' END Tipo,\r\n" +
                    "\t\t\t\tCa.Oid, De.nSub Nome \r\n" +
                    "\t\t\t   FROM Descendencia_V De, Categoria Ca \r\n" +
                    "\t\t\t   WHERE De.rSub = Ca.Oid And De.rSuper in (" + string.Join(",", listaOidsCategoriasDeRegionais) + ")\r\n" +
                    "\t\t\t   ORDER BY Nome;";

                using (SqlCommand command = new SqlCommand(query, connection))
                {
                    using (SqlDataReader reader = command.ExecuteReader())
                    {
                        var listaRegionaisDoBanco = new List<ListarRegionalOutput>();
                        while (reader.Read())
                        {
                            // The direct casts assume non-null columns. A DBNull value throws
                            // InvalidCastException, which Executar's catch turns into an error
                            // result.
                            listaRegionaisDoBanco.Add(new ListarRegionalOutput
                            {
                                Nome = (string)reader["Nome"],
                                RegionalOid = (int)reader["Oid"],
                                TipoRegional= (string)reader["Tipo"],
                            });
                        }

                        // Rows are projected into new instances that carry the same three fields
                        // before they are wrapped in the output.
                        var regionais = new ListarRegionaisOutput { 
                            Regionais = listaRegionaisDoBanco
                                .Select(t => new ListarRegionalOutput
                                {
                                    Nome = t.Nome,
                                    RegionalOid = t.RegionalOid,
                                    TipoRegional = t.TipoRegional,
                                })                                
                                .ToList()
                        };

                        // Status is SUCESSO even when no rows match, in which case Regionais is an
                        // empty list.
                        return new ResultadoOperacao<ListarRegionaisOutput>
                        {
                            Resultado = regionais,
                            Erro = null,
                            Status = StatusOperacao.SUCESSO
                        };
                    }
                }
            }
        }
    }
}
