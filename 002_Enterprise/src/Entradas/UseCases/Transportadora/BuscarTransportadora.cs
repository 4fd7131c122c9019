/*
 * Looks up carriers in the database by optional name, type and code, and returns their code and
 * name sorted by name inside a success result. Executar hands the work to _ObterNoBanco and turns
 * any thrown exception into a result object through ObterResultadoOperacaoParaExcecao, so callers
 * inspect Status instead of catching. The filtering, projection and ordering are done by the EF
 * context's query.
 */
using DocumentFormat.OpenXml.Office2010.ExcelAc;
using DocumentFormat.OpenXml.Spreadsheet;
using Enterprise.DB;
using Enterprise.Logging;
using Enterprise.Utils;
using Microsoft.EntityFrameworkCore;
using System.Data.SqlClient;
using System.Reflection;

namespace Enterprise.UseCases.Transportadora
{
    public class BuscarTransportadora
    {
        public ResultadoOperacao<BuscarTransportadoraOutput> Executar(BuscarTransportadoraInput filtros, EnterpriseDBContext dbContext)
        {
            try
            {
                return _ObterNoBanco(filtros, dbContext);
            }
            catch (Exception ex)
            {
                // Any failure in opening the connection or running the query comes back here as a
                // failed result, not as an exception.
                return ObterResultadoOperacaoParaExcecao<BuscarTransportadoraOutput>.Obter(ex);
            }
        }

        private ResultadoOperacao<BuscarTransportadoraOutput> _ObterNoBanco(BuscarTransportadoraInput filtros, EnterpriseDBContext dbContext)
        {
            Log log = new Log(MethodBase.GetCurrentMethod().Name);

            using (SqlConnection conn = new SqlConnection(dbContext.Database.GetDbConnection().ConnectionString))
            {
                conn.Open();

                // Each filter counts only when its input is not null or whitespace; otherwise its
                // condition is true. A name matches by prefix or by LIKE, so "Tra" finds
                // "Transportes Sul" and "%Sul%" finds it too. Type and code must match exactly.
                List<TransportadoraOutput> transportadoras = dbContext.Transportadoras.Where(t =>
                (!String.IsNullOrWhiteSpace(filtros.Nome) ? (t.Nome.StartsWith(filtros.Nome) || EF.Functions.Like(t.Nome, filtros.Nome)) : true) &&
                (!String.IsNullOrWhiteSpace(filtros.TipoTransportadora) ? t.TipoTransportadora == filtros.TipoTransportadora : true) &&
                (!String.IsNullOrWhiteSpace(filtros.CodTran) ? t.CodigoTran == filtros.CodTran : true))
                .Select(t => new TransportadoraOutput
                {
                    CodTran = t.CodigoTran,
                    Nome = t.Nome
                })
                .OrderBy(t => t.Nome)
                .ToList();

                // A search that matches nothing still succeeds, returning an empty list.
                return new ResultadoOperacao<BuscarTransportadoraOutput>
                {
                    Resultado = new BuscarTransportadoraOutput
                    {
                        Transportadoras = transportadoras
                    },
                    Erro = null,
                    Status = StatusOperacao.SUCESSO
                };
            }
        }
    }

    public class TransportadoraOutput
    {
        public string Nome { get; set; }
        public string CodTran { get; set; }
    }

    public record BuscarTransportadoraOutput
    {
        public List<TransportadoraOutput> Transportadoras { get; set; }
    }
}
