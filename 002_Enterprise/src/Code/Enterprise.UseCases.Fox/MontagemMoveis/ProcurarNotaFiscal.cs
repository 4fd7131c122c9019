/*
 * Adapts the invoice search for the Fox layer by passing branch, invoice number and series to the
 * core search on a database context opened in test or normal mode. On success the matches become a
 * Fox cursor; otherwise the core status and error pass through, and exceptions become an exception
 * result.
 */
using Enterprise.DB;
using Enterprise.UseCases.MontagemMoveis;
using Enterprise.DB.Utils;

namespace Enterprise.Fox.UseCases.MontagemMoveis
{
    public class ProcurarNotaFiscal
    {
        public ResultadoOperacaoFox Executar(string codigoFilial, string numeroNota, string serie, bool testeUnitario)
        {
            try
            {
                // The context is disposed when the using block ends, after the cursor has been
                // built from the results.
                using (var db = new ObterDBContext().Obter(testeUnitario))
                {
                    var useCase = new Enterprise.UseCases.MontagemMoveis.ProcurarNotaFiscal();
                    var input = new Enterprise.UseCases.MontagemMoveis.ProcurarNotaFiscal.Input
                    {
                        CodigoFilial = codigoFilial,
                        NumeroNota = numeroNota,
                        Serie = serie
                    };
                    var resultado = useCase.Executar(input, db);
                    var resultadoOperacao = new ResultadoOperacaoFox
                    {
                        Status = resultado.Status,
                        Erro = resultado.Erro
                    };

                    // Rows are built only on SUCESSO and keep the core order; Valor takes
                    // ValorContabil and Tpo takes HierarquiaNumero.
                    if (resultado.Status == StatusOperacao.SUCESSO)
                        resultadoOperacao.Resultado = CursorFox.ConverterListaParaCursorFox(resultado.Resultado.NotasFiscais.Select(p => new CursorNotaPesquisada
                        {
                            NumeroOrdem = p.NumeroOrdem,
                            NotaFiscal = p.NumeroNota,
                            Serie = p.Serie,
                            Filial = p.CodigoFilial,
                            Valor = p.ValorContabil,
                            DataEmissao = p.DataEmissao,
                            Tpo = p.HierarquiaNumero
                        }));

                    return resultadoOperacao;
                }
            }

            catch (Exception ex)
            {
                return ResultadoOperacaoFox.ObterResultadoExcecao(ex);
            }
        }

        /// <summary>
        /// Cursor row for one matched invoice, including its branch code and issue date as returned
        /// by the search.
        /// </summary>
        private record CursorNotaPesquisada
        {
            public int NumeroOrdem { get; set; }
            public string NotaFiscal { get; set; }
            public string Serie { get; set; }
            public string Filial { get; set; }
            public decimal Valor { get; set; }
            public DateTime DataEmissao { get; set; }
            public string Tpo { get; set; }
        };
    }
}
