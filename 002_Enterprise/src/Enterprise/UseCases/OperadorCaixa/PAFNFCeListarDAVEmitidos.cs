/*
 * Lists DAVs issued by one branch within a date range by running a raw SQL query through
 * ExecutarSQL.Dict and mapping each row to a DAVEmitidosOutput, with Executar turning any
 * exception from ObterNoBanco into an error result.
 */
using Enterprise.DB;
using Enterprise.UseCases.Erros;
using Enterprise.Utils;
using System.Globalization;

namespace Enterprise.UseCases.OperadorCaixa
{
    public class PAFNFCeListarDAVEmitidos
    {
        public ResultadoOperacao<PAFNFCeListarDAVEmitidosOutput> Executar(string CodigoFilial, DateTime DataInicial, DateTime DataFinal, EnterpriseDBContext dbContext)
        {
            try
            {
                return ObterNoBanco(CodigoFilial, DataInicial, DataFinal, dbContext);
            }
            catch (Exception ex)
            {
                return ObterResultadoOperacaoParaExcecao<PAFNFCeListarDAVEmitidosOutput>.Obter(ex);
            }
        }

        public ResultadoOperacao<PAFNFCeListarDAVEmitidosOutput> ObterNoBanco(string CodigoFilial, DateTime DataInicial, DateTime DataFinal, EnterpriseDBContext dbContext)
        {
            string DataInicialNumerico = DataInicial.ToString("yyyyMMdd", CultureInfo.InvariantCulture);
            string DataFinalNumerico = DataFinal.ToString("yyyyMMdd", CultureInfo.InvariantCulture);
            // Dates use the invariant yyyyMMdd format, and single quotes in the branch code are
            // doubled, as in a'b to a''b, before both are placed into the query text.
            string FilialSegura = CodigoFilial?.Replace("'", "''");

            // Rows are kept only when NUMDAV is present and is neither '0' nor a single space;
            // every row gets the fixed title 'Orçamento', and results are ordered by NUMDAV.
            var RetLst = ExecutarSQL.Dict($@"SELECT P.DTPEDIDO DATADAV, P.VALPED VALORDAV, PC.NUMDAV NUMERODAV, 'Orçamento' TITULODAV, 
                                                       P.RAZAOCLI CLIENTEDAV, P.CGCCLI CPFCNPJ 
                                                FROM PEDICLICAD P 
                                                INNER JOIN PEDICLICOMPLEMENTO PC ON P.NUMPED = PC.NUMPED
                                                WHERE P.FILIAL = '{FilialSegura}'
                                                  AND P.DTPEDIDO >= '{DataInicialNumerico}'
                                                  AND (P.DTPEDIDO - 1) < '{DataFinalNumerico}'
                                                  AND PC.NUMDAV <> '0' 
                                                  AND PC.NUMDAV IS NOT NULL AND PC.NUMDAV <> ' ' 
                                                ORDER BY PC.NUMDAV ", dbContext);

            var Lst = RetLst.Select(r => new DAVEmitidosOutput
            {
                NumeroDAV = r["NUMERODAV"]?.ToString() ?? "",
                DataDAV = DateTime.Parse(r["DATADAV"]?.ToString()),
                TituloDAV = r["TITULODAV"]?.ToString() ?? "",
                ValorDAV = decimal.Parse(r["VALORDAV"]),
                NomeClienteDAV = r["CLIENTEDAV"]?.ToString() ?? "",
                CPFCNPJDAV = r["CPFCNPJ"]?.ToString() ?? ""
            }).ToList();

            return new ResultadoOperacao<PAFNFCeListarDAVEmitidosOutput>()
            {
                Resultado = new PAFNFCeListarDAVEmitidosOutput {
                    DavEmitidos = Lst
                },
                Erro = null,
                Status = StatusOperacao.SUCESSO
            };
        }
    }
}
