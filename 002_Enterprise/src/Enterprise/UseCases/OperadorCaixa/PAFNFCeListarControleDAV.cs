/*
 * Lists orders from one branch within a date range that carry a DAV number and have items with
 * SITFAT 0. It builds a raw SQL query, runs it through ExecutarSQL.Dict and maps each returned row
 * to a CtrlDAVEmitidosOutput. Executar only wraps ObterNoBanco, so any exception, such as a failed
 * query or an unparsable date, becomes a result from ObterResultadoOperacaoParaExcecao.
 */
using Enterprise.DB;
using Enterprise.UseCases.Erros;
using Enterprise.Utils;
using System.Globalization;

namespace Enterprise.UseCases.OperadorCaixa
{
    public class PAFNFCeListarControleDAV
    {
        public ResultadoOperacao<PAFNFCeListarControleDAVOutput> Executar(string CodigoFilial, DateTime DataInicial, DateTime DataFinal, EnterpriseDBContext dbContext)
        {
            try
            {
                return ObterNoBanco(CodigoFilial, DataInicial, DataFinal, dbContext);
            }
            catch (Exception exception)
            {
                return ObterResultadoOperacaoParaExcecao<PAFNFCeListarControleDAVOutput>.Obter(exception);
            }
        }

        public ResultadoOperacao<PAFNFCeListarControleDAVOutput> ObterNoBanco(string CodigoFilial, DateTime DataInicial, DateTime DataFinal, EnterpriseDBContext dbContext)
        {
            // Dates are written as eight-digit year-month-day strings with the invariant culture,
            // so the text compared with DTPEDIDO does not depend on the machine's locale.
            string DataInicialNumerico = DataInicial.ToString("yyyyMMdd", CultureInfo.InvariantCulture);
            string DataFinalNumerico = DataFinal.ToString("yyyyMMdd", CultureInfo.InvariantCulture);
            // Single quotes are doubled so a quote inside the branch code stays within the SQL
            // string literal; for example, a'b becomes a''b. A null code stays null and is
            // interpolated as empty text.
            string FilialSegura = CodigoFilial?.Replace("'", "''");

            // DISTINCT is needed because joining ITEMCLICAD yields one row per order item, and the
            // rows come back ordered by NUMDAV.
            var DtEmissoesDAV = ExecutarSQL.Dict($@"SELECT DISTINCT PD.NUMPED, PD.DTPEDIDO, PD.SITVEN, PDC.NUMDAV, PD.FILIAL
                                                FROM PEDICLICAD PD
                                                JOIN PEDICLICOMPLEMENTO PDC ON PD.NUMPED = PDC.NUMPED
                                                JOIN ITEMCLICAD IT ON PD.NUMPED = IT.NUMPED
                                                WHERE PD.FILIAL = '{FilialSegura}'
                                                  AND PD.DTPEDIDO >= '{DataInicialNumerico}' 
                                                  AND (PD.DTPEDIDO - 1) < '{DataFinalNumerico}'
                                                  AND PDC.NUMDAV > 0
                                                  AND IT.SITFAT = 0
                                                ORDER BY PDC.NUMDAV ", dbContext);

            var ConvertList = DtEmissoesDAV.Select(r => new CtrlDAVEmitidosOutput
            {
                NumPED = r["NUMPED"]?.ToString() ?? "",
                DtPedido = DateTime.Parse(r["DTPEDIDO"]?.ToString()),
                SitVen = r["SITVEN"]?.ToString() ?? "",
                NumeroDAV = r["NUMDAV"]?.ToString() ?? "",
                Filial = r["FILIAL"]?.ToString() ?? ""
            }).ToList();

            return new ResultadoOperacao<PAFNFCeListarControleDAVOutput>()
            {
                Resultado = new PAFNFCeListarControleDAVOutput
                {
                    ctrlDavEmitidos = ConvertList
                },
                Erro = null,
                Status = StatusOperacao.SUCESSO
            };
        }
    }

    public record PAFNFCeListarControleDAVOutput
    {
        public List<CtrlDAVEmitidosOutput> ctrlDavEmitidos { get; set; }
    }

    public record CtrlDAVEmitidosOutput
    {
        public string NumPED { get; set; }
        public DateTime DtPedido { get; set; }
        public string SitVen { get; set; }
        public string NumeroDAV { get; set; }
        public string Filial { get; set; }
    }
}
