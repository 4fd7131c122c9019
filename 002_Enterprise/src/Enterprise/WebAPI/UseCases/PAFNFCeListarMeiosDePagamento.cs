/*
 * Lists each payment recorded against a branch's outgoing model 55 or 65 invoices in a date range,
 * with invoice data, document type, card administrator, customer identifier and a NAOTRIBUTADO
 * flag. Executar wraps ObterNoBanco so any exception, including a failed parse, becomes the result
 * of ObterResultadoOperacaoParaExcecao.Obter. ObterNoBanco formats the dates, escapes the branch
 * code, runs one query through DB.ExecutarSQL.Dict and maps the rows by alias.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Enterprise.Utils;

namespace Enterprise.UseCases.OperadorCaixa
{
    public class PAFNFCeListarMeiosDePagamento
    {
        public ResultadoOperacao<PAFNFCeListarMeiosDePagamentoOutput> Executar(
            string codigoFilial,
            DateTime dataInicial,
            DateTime dataFinal,
            DB.EnterpriseDBContext dbContext)
        {
            try
            {
                return ObterNoBanco(codigoFilial, dataInicial, dataFinal, dbContext);
            }
            catch (Exception ex)
            {
                return ObterResultadoOperacaoParaExcecao<PAFNFCeListarMeiosDePagamentoOutput>.Obter(ex);
            }
        }

        public ResultadoOperacao<PAFNFCeListarMeiosDePagamentoOutput> ObterNoBanco(
            string codigoFilial,
            DateTime DataInicial,
            DateTime DataFinal,
            DB.EnterpriseDBContext dbContext)
        {
            // Whole-day eight-digit bounds, compared inclusively against DTEMIS.
            string dtIni = DataInicial.ToString("yyyyMMdd", System.Globalization.CultureInfo.InvariantCulture);
            string dtFim = DataFinal.ToString("yyyyMMdd", System.Globalization.CultureInfo.InvariantCulture);
            // Single quotes are doubled to keep the code inside its SQL literal, and null becomes
            // an empty literal.
            string filial = codigoFilial?.Replace("'", "''");

            // Rows come from PAGAMENTOVENDA, so an invoice paid two ways yields two rows. The
            // inner join drops payments whose RTIPODOC has no TIPODEDOCUMENTO_R match, and the
            // left joins leave ADMINISTRADORACARTAO and CPFCNPJCLIENTE null when absent.
            // NAOTRIBUTADO is 1 when no item has a CT ending outside 40 and 41: items ending 40
            // and 41 give 1, one ending 00 gives 0, and an invoice with no items gives 1. Without
            // ORDER BY, row order is not fixed.
            List<Dictionary<string, string>> sqlRows = DB.ExecutarSQL.Dict(
                $"SELECT NF.DTEMIS DATAEMISSAONF, NF.MODELONF, NF.NUMNOTA, NF.SERIE, ' ' CODIGODOCUMENTO, \r\n                                                       PG.RTIPODOC OIDTIPODOCUMENTO, TD.NOME DOCUMENTO, PG.VALOR VALORNOTAFISCAL, \r\n                                                       AD.NOME ADMINISTRADORACARTAO, CL.IDENTIFICADOR CPFCNPJCLIENTE, PG.RCLIENTE OIDCLIENTE, \r\n                                                       CASE WHEN NOT EXISTS (SELECT 1 FROM ITNFSAICAD IT WHERE IT.NUMORD = NF.NUMORD AND RIGHT(IT.CT,2) NOT IN ('40','41')) THEN 1 ELSE 0 END NAOTRIBUTADO\r\n                                                FROM PAGAMENTOVENDA PG \r\n                                                JOIN NFSAIDACAD NF ON NF.NUMORD = PG.NUMORD \r\n                                                JOIN TIPODEDOCUMENTO_R TD ON PG.RTIPODOC = TD.OID \r\n                                                LEFT JOIN ADMINISTRADORA_R AD ON PG.RCLIENTE = AD.OID \r\n                                                LEFT JOIN CLIENTE_R CL ON NF.CODCLIE = CL.OID \r\n                                                WHERE NF.FILIAL = '{filial}' \r\n                                                  AND NF.DTEMIS >= '{dtIni}' AND NF.DTEMIS <= '{dtFim}'\r\n                                                  AND NF.TPO LIKE '2%' \r\n                                                  AND NF.MODELONF IN ('55','65') \r\n                                                  AND NF.ATUALIZ = 1 AND NF.DTCANCEL IS NULL ", dbContext);

            // DateTime.Parse, int.Parse and decimal.Parse throw on null or unparseable text, for
            // example a payment with a null RCLIENTE. One such row turns the whole call into
            // Executar's error result rather than a partial list.
            List<MeiosDePagamentoOutput> ListaMeiosDePagamento = sqlRows.Select(r => new MeiosDePagamentoOutput
            {
                DataEmissaoNF = DateTime.Parse(r["DATAEMISSAONF"]?.ToString()),
                ModeloNF = r["MODELONF"]?.ToString() ?? "",
                NumNota = r["NUMNOTA"]?.ToString() ?? "",
                Serie = r["SERIE"]?.ToString() ?? "",
                CodigoDocumento = r["CODIGODOCUMENTO"]?.ToString() ?? "",
                OidTipoDocumento = int.Parse(r["OIDTIPODOCUMENTO"]),
                Documento = r["DOCUMENTO"]?.ToString() ?? "",
                ValorNotaFiscal  = decimal.Parse(r["VALORNOTAFISCAL"]),
                AdministradoraCartao = r["ADMINISTRADORACARTAO"]?.ToString() ?? "",
                CPFCNPJCliente = r["CPFCNPJCLIENTE"]?.ToString() ?? "",
                OidCliente = int.Parse(r["OIDCLIENTE"]),
                NaoTributado = int.Parse(r["NAOTRIBUTADO"])
            }).ToList();

            return new ResultadoOperacao<PAFNFCeListarMeiosDePagamentoOutput>()
            {
                Resultado = new PAFNFCeListarMeiosDePagamentoOutput()
                {
                    MeiosPagto = ListaMeiosDePagamento
                },
                Erro = null,
                Status = StatusOperacao.SUCESSO
            };

        }
    }
}
