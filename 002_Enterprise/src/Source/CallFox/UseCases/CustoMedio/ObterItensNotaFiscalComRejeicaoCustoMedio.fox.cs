/*
 * Lists the invoice items tied to an average-cost rejection, filtered by order number, invoice
 * type, situation and reason code. The caller's plain integers are cast to the use case's enum
 * types, and the use case runs against a context created and disposed within this call. On SUCESSO
 * each item is flattened into a CursorItemRejeicaoNotaFiscal before ConverterListaParaCursorFox
 * fills Resultado. Other outcomes keep only Status and Erro, and exceptions become a result
 * through ObterResultadoExcecao.
 */
using Microsoft.EntityFrameworkCore;
using Enterprise.DB;
using Enterprise.UseCases.CustoMedio;
using Enterprise.DB.Utils;

namespace Enterprise.Fox.UseCases.CustoMedio;

public class ObterItensNotaFiscalComRejeicaoCustoMedio
{
    private record CursorItemRejeicaoNotaFiscal
    {
        public string? Item { get; set; }

        public string? Produto { get; set; }

        public string? Descricao { get; set; }

        public decimal Quantidade { get; set; }

        public string? Unidade { get; set; }

        public decimal Preco { get; set; }

        public string? Cst { get; set; }

        /// <summary>
        /// Filled with 1 unless CustoMedioAtualizado is false; if that source is a nullable bool,
        /// null also gives 1.
        /// </summary>
        public int AtualizacaoCusto { get; set; }

        /// <summary>
        /// Custo and IcmsCusto stay nullable, so a null from the source item is kept rather than
        /// turned into zero, unlike Quantidade and Preco.
        /// </summary>
        public decimal? Custo { get; set; }

        public decimal? IcmsCusto { get; set; }
    }

    public ResultadoOperacaoFox Executar(int numeroOrdem, string tipoNotaFiscal, int situacao, int codigoMotivo, bool testeUnitario)
    {
        try
        {
            using var db = new ObterDBContext().Obter(testeUnitario);

            var useCase = new Enterprise.UseCases.CustoMedio.ObterItensNotaFiscalComRejeicaoCustoMedio();
            // The casts to SituacaoRejeicaoCustoOnline and CodigoMotivoRejeicaoCustoMedio do not
            // validate. An integer with no named enum member still passes through as that numeric
            // value.
            var input = new Enterprise.UseCases.CustoMedio.ObterItensNotaFiscalComRejeicaoCustoMedio.Input()
            {
                NumeroOrdem = numeroOrdem,
                TipoNotaFiscal = tipoNotaFiscal,
                Situacao = (SituacaoRejeicaoCustoOnline)situacao,
                CodigoMotivo = (CodigoMotivoRejeicaoCustoMedio)codigoMotivo
            };
            var resultado = useCase.Executar(input, db);

            var resultadoFox = new ResultadoOperacaoFox()
            {
                Status = resultado.Status,
                Erro = resultado.Erro
            };

            if (resultado.Status == StatusOperacao.SUCESSO)
            {
                // The item's code is copied into Produto, and the three cost fields are renamed
                // into the cursor's column names.
                resultadoFox.Resultado = resultado.Resultado.Itens.Select(p => new CursorItemRejeicaoNotaFiscal()
                {
                    Item = p.Item,
                    Produto = p.CodigoProduto,
                    Descricao = p.Descricao,
                    Quantidade = p.Quantidade,
                    Unidade = p.Unidade,
                    Preco = p.Preco,
                    Cst = p.Cst,
                    AtualizacaoCusto = p.CustoMedioAtualizado != false ? 1 : 0,
                    Custo = p.ValorCustoMedioAtualizado,
                    IcmsCusto = p.ValorICMSCustoMedioAtualizado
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
