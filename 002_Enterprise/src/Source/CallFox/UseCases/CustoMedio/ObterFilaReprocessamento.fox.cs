/*
 * Runs the average-cost reprocessing queue use case against a database context and repackages its
 * outcome as a ResultadoOperacaoFox. Status and Erro are always copied over. Only on SUCESSO are
 * the returned items flattened into CursorFila records and passed through
 * ConverterListaParaCursorFox to fill Resultado. Any exception, including one raised while
 * creating the context, is caught and returned as a result instead of escaping to the caller.
 */
using Enterprise.DB;
using Enterprise.UseCases.CustoMedio;
using Enterprise.DB.Utils;

namespace Enterprise.Fox.UseCases.CustoMedio;

public class ObterFilaReprocessamento
{
    /// <summary>
    /// Flat shape of each queue row handed to the cursor conversion; InclusaoManual is an int
    /// rather than a bool, so the flag travels as 0 or 1.
    /// </summary>
    private record CursorFila
    {
        public int Id { get; set; }

        public string? Produto { get; set; }

        public string? Descricao { get; set; }

        public string? Filial { get; set; }

        public int? NumeroOrdem { get; set; }

        public string? NotaFiscal { get; set; }

        public string? Tpo { get; set; }

        public string? CodigoNomeTpo { get; set; }

        public string? Tipo { get; set; }

        public int? FornecedorOid { get; set; }

        public string? Fornecedor { get; set; }

        public DateTime? Data { get; set; }

        public int InclusaoManual { get; set; }
    }

    public ResultadoOperacaoFox Executar(bool testeUnitario)
    {
        try
        {
            // The context is disposed when Executar leaves, on both the normal path and the catch
            // path.
            using var db = new ObterDBContext().Obter(testeUnitario);

            var useCase = new Enterprise.UseCases.CustoMedio.ObterFilaReprocessamento();
            var resultado = useCase.Executar(db);

            var resultadoFox = new ResultadoOperacaoFox()
            {
                Status = resultado.Status,
                Erro = resultado.Erro
            };

            // On any other status Resultado stays unset, so callers must check Status before
            // reading it.
            if (resultado.Status == StatusOperacao.SUCESSO)
            {
                // InclusaoManual becomes 1 unless the source value is false; if that source is a
                // nullable bool, null also yields 1.
                resultadoFox.Resultado = resultado.Resultado.Itens.Select(p => new CursorFila()
                {
                    Id = p.Id,
                    Produto = p.CodigoProduto,
                    Descricao = p.Descricao,
                    Filial = p.CodigoFilial,
                    NumeroOrdem = p.NumeroOrdem,
                    NotaFiscal = p.NotaFiscal,
                    Tpo = p.Tpo,
                    CodigoNomeTpo = p.CodigoNomeTpo,
                    Tipo = p.Tipo,
                    FornecedorOid = p.FornecedorOid,
                    Fornecedor = p.Fornecedor,
                    Data = p.Data,
                    InclusaoManual = p.InclusaoManual != false ? 1 : 0
                }).ConverterListaParaCursorFox();
            }

            return resultadoFox;
        }
        catch (Exception ex)
        {
            return ResultadoOperacaoFox.ObterResultadoExcecao(ex);
        }
    }
}
