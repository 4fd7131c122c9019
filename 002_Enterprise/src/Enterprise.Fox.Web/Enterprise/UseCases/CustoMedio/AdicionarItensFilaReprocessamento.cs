/*
 * Bridges a Fox caller to the shared reprocessing-queue use case. It converts the array passed in
 * `fila` into a list of input items and runs the use case inside a database context opened for
 * this call. On success it turns the returned queue items into a Fox cursor. Any exception is
 * turned into an exception result rather than thrown back to the caller.
 */
using Enterprise.DB;
using Enterprise.UseCases;
using Enterprise.UseCases.CustoMedio;
using Enterprise.DB.Utils;

namespace Enterprise.Fox.UseCases.CustoMedio {
    public class AdicionarItensFilaReprocessamento
    {
        /// <summary>
        /// Row shape of the cursor returned on success. InclusaoManual is an int flag, filled below
        /// with 1 or 0, not a bool.
        /// </summary>
        private record CursorFila
        {
            public int Id { get; set; }
            public string? Produto { get; set; }
            public string? Descricao { get; set; }
            public string? Filial { get; set; }
            public int? NumeroOrdem { get; set; }
            /// <summary>
            /// Holds the note number and series joined by a slash, or null when there is no note
            /// number.
            /// </summary>
            public string? NotaFiscal { get; set; }
            public string? Tpo { get; set; }
            public string? CodigoNomeTpo { get; set; }
            public string? Tipo { get; set; }
            public int? FornecedorOid { get; set; }
            public string? Fornecedor { get; set; }
            public DateTime? Data { get; set; }
            public int InclusaoManual { get; set; }
        }

        /// <summary>
        /// `fila` is only read here to build the input; `testeUnitario` is passed to ObterDBContext
        /// to pick which context is opened.
        /// </summary>
        public ResultadoOperacaoFox Executar(
            ref object fila,
            bool testeUnitario
        )
        {
            try
            {
                // The using block disposes the context only after the result cursor has been
                // built, so the conversion below still runs while the context is open.
                using (EnterpriseDBContext dbContext = new ObterDBContext().Obter(testeUnitario))
                {
                    var adicionarItensFilaReprocessamento = new Enterprise.UseCases.CustoMedio.AdicionarItensFilaReprocessamento();

                    // The listed names are the InputItem properties filled from each entry of
                    // `fila`. ToList materializes the converted items before the use case receives
                    // them.
                    var input = new Enterprise.UseCases.CustoMedio.AdicionarItensFilaReprocessamento.Input
                    {
                        Itens = CursorFox.ConverterArrayFoxParaLista<Enterprise.UseCases.CustoMedio.AdicionarItensFilaReprocessamento.InputItem>(fila, [
                            "CodigoFilial",
                            "NumeroOrdem",
                            "NumeroNota",
                            "Serie",
                            "FornecedorOid",
                            "Data",
                            "Tipo",
                            "CodigoProduto",
                            "QuantidadeProduto",
                            "InclusaoManual",
                            "Historico",
                            "UsuarioOid"
                        ]).ToList()
                    };

                    // The use case gets the open context and an ObterDataHoraBD instance from
                    // which it can take the current time.
                    var resultadoOperacao = adicionarItensFilaReprocessamento.Executar(input, dbContext, new ObterDataHoraBD());

                    // Status and Erro are copied for every outcome, including failures, so the
                    // caller can always read them.
                    var resultadoOperacaoFox = new ResultadoOperacaoFox
                    {
                        Status = resultadoOperacao.Status,
                        Erro = resultadoOperacao.Erro
                    };

                    // On any status other than SUCESSO, Resultado stays unset and only Status and
                    // Erro are returned.
                    if (resultadoOperacao.Status == StatusOperacao.SUCESSO)
                    {
                        // NotaFiscal example: NumeroNota "123  " with Serie "1" becomes "123/1". A
                        // null, empty or blank number gives null. InclusaoManual becomes 1 only
                        // when it equals true; any other value becomes 0.
                        resultadoOperacaoFox.Resultado = CursorFox.ConverterListaParaCursorFox(from p in resultadoOperacao.Resultado.Itens
                                                                                               select new CursorFila
                                                                                               {
                                                                                                   Id = p.Id,
                                                                                                   Produto = p.CodigoProduto,
                                                                                                   Descricao = p.DescricaoProduto,
                                                                                                   Filial = p.CodigoFilial,
                                                                                                   NumeroOrdem = p.NumeroOrdem,
                                                                                                   NotaFiscal = !string.IsNullOrWhiteSpace(p.NumeroNota) ? $"{p.NumeroNota.TrimEnd()}/{p.Serie}" : null,
                                                                                                   Tpo = p.Tpo,
                                                                                                   CodigoNomeTpo = p.CodigoNomeTpo,
                                                                                                   Tipo = p.Tipo,
                                                                                                   FornecedorOid = p.FornecedorOid,
                                                                                                   Fornecedor = p.Fornecedor,
                                                                                                   Data = p.Data,
                                                                                                   InclusaoManual = p.InclusaoManual == true ? 1 : 0
                                                                                               });
                    }

                    // Returned while still inside the using, so the context is disposed right
                    // after.
                    return resultadoOperacaoFox;
                }
            }
            catch (Exception ex)
            {
                // Any exception thrown while opening the context, converting or running the use
                // case ends here.
                return ResultadoOperacaoFox.ObterResultadoExcecao(ex);
            }
        }
    }
}
