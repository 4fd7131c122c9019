/*
 * Adapts a product-and-branch mix query for Fox callers: it normalizes the two loosely typed code
 * arguments into string lists, runs the core GerarListaMixProdutosFiliais use case against a
 * database context, and returns its status and error. On success, each result item is flattened
 * into a CursorProduto row and converted into a Fox cursor. Any exception, whether from context
 * creation, input conversion or the use case, becomes an exception result instead of propagating.
 */
using Enterprise.DB;
using Enterprise.Fox.UseCases;
using System;
using System.Linq;
using Enterprise.UseCases.Produto;
using Enterprise.UseCases;
using Enterprise.DB.Utils;

namespace Enterprise.Fox.UseCases.Produto
{
    public class GerarListaMixProdutosFiliais
    {
        /// <summary>
        /// The produtos and filiais arguments accept either a single string or an array-like Fox
        /// value. testeUnitario is passed only to the context factory.
        /// </summary>
        public ResultadoOperacaoFox Executar(
            ref object produtos,
            ref object filiais,
            bool testeUnitario)
        {
            ResultadoOperacaoFox resultado;

            // Context creation sits inside the try, so a failure to obtain the database context is
            // also returned as an exception result.
            try
            {
                using EnterpriseDBContext db = new ObterDBContext().Obter(testeUnitario);

                Enterprise.UseCases.Produto.GerarListaMixProdutosFiliais useCase = new();
                // A plain string becomes a one-element list, so "123" yields ["123"]. Any other
                // value, including null, goes through ConverterArrayFoxParaLista, whose handling
                // of null is not shown here.
                var input = new Enterprise.UseCases.Produto.GerarListaMixProdutosFiliais.Input()
                {
                    CodigosProdutos = produtos is string stringProduto
                    ? new[] { stringProduto }.ToList()
                    : CursorFox.ConverterArrayFoxParaLista<string>(produtos).ToList(),

                    CodigosFiliais = filiais is string stringFilial
                    ? new[] { stringFilial }.ToList()
                    : CursorFox.ConverterArrayFoxParaLista<string>(filiais).ToList(),
                };
                // The using declaration keeps db open until the try block ends, so the cursor
                // conversion below still runs while the context is alive.
                var output = useCase.Executar(input, db, new Enterprise.UseCases.Produto.BuscarDadosMixProdutosFilial());
                resultado = new ResultadoOperacaoFox
                {
                    Status = output.Status,
                    Erro = output.Erro
                };

                // On a non-success status, Resultado is left unset and only Status and Erro reach
                // the caller.
                if (output.Status == ResultadoOperacaoStatus.Sucesso)
                {
                    // Nullable numbers collapse to 0 through GetValueOrDefault. Nullable flags
                    // become 1 only when true, so both null and false give 0 and cannot be told
                    // apart afterward.
                    resultado.Resultado = CursorFox.ConverterListaParaCursorFox(
                        output.Resultado.Itens
                        .Select(p => new CursorProduto
                        {
                            Codigo = p.CodigoProduto,
                            Referencia = p.Referencia,
                            Descricao = p.Descricao,
                            Filial = p.CodigoFilial,
                            NomeFilial = p.NomeFilial,
                            EstoqueMinimo = p.EstoqueMinimo.GetValueOrDefault(),
                            EstoqueMaximo = p.EstoqueMaximo.GetValueOrDefault(),
                            LoteEconomico = p.LoteEconomico.GetValueOrDefault(),
                            SaldoMinimoEstoque = p.SaldoMinimoEstoque.GetValueOrDefault(),
                            QuantidadeMinimaCompra = p.QuantidadeMinimaCompra.GetValueOrDefault(),
                            QuantidadeMinimaVenda = p.QuantidadeMinimaVenda.GetValueOrDefault(),
                            Localizacao = p.Localizacao,
                            TipoEntrega = p.TipoEntrega,

                            ControlaLote = p.ControlaLote.GetValueOrDefault() ? 1 : 0,
                            ParticipaSugestaoCompras = p.ParticipaSugestaoCompras.GetValueOrDefault() ? 1 : 0,
                            BloqueiaEntregaFutura = p.BloqueiaEntregaFutura.GetValueOrDefault() ? 1 : 0,
                            BloqueiaSolicitacaoTransferencia = p.BloqueiaSolicitacaoTransferencia.GetValueOrDefault() ? 1 : 0,
                            BloquearVenda = p.BloquearVenda.GetValueOrDefault() ? 1 : 0,
                            BloqueiaReservaLote = p.BloqueiaReservaLote.GetValueOrDefault() ? 1 : 0,
                            BloqueiaSugestaoAbastecimento = p.BloqueiaSugestaoAbastecimento.GetValueOrDefault() ? 1 : 0,
                            ControlaValidade = p.ControlaValidade.GetValueOrDefault() ? 1 : 0,
                            BloquearCompra = p.BloquearCompra.GetValueOrDefault() ? 1 : 0,
                            BloquearRecebimentoTransferencia = p.BloquearRecebimentoTransferencia.GetValueOrDefault() ? 1 : 0,
                        }));
                }
            }
            catch (Exception e)
            {
                // Status and Erro come from ObterResultadoExcecao, replacing anything the use case
                // produced.
                resultado = ResultadoOperacaoFox.ObterResultadoExcecao(e);
            }

            return resultado;
        }

        /// <summary>
        /// This is the flat row shape handed to ConverterListaParaCursorFox. Given the mapping
        /// above, its decimals are never null, and its strings copy the item values unchanged,
        /// nulls included.
        /// </summary>
        private record CursorProduto
        {
            public string Codigo { get; set; }
            public string Referencia { get; set; }
            public string Descricao { get; set; }
            public string Filial { get; set; }
            public string NomeFilial { get; set; }
            public decimal EstoqueMinimo { get; set; }
            public decimal EstoqueMaximo { get; set; }
            public decimal LoteEconomico { get; set; }
            public decimal SaldoMinimoEstoque { get; set; }
            public decimal QuantidadeMinimaCompra { get; set; }
            public decimal QuantidadeMinimaVenda { get; set; }
            public string Localizacao { get; set; }
            public string TipoEntrega { get; set; }

            /// <summary>
            /// Flags are stored as int rather than bool and always hold 0 or 1, because Executar
            /// derives each one with a ternary.
            /// </summary>
            public int ControlaLote { get; set; }
            public int ParticipaSugestaoCompras { get; set; }
            public int BloqueiaEntregaFutura { get; set; }
            public int BloqueiaSolicitacaoTransferencia { get; set; }
            public int BloquearVenda { get; set; }
            public int BloqueiaReservaLote { get; set; }
            public int BloqueiaSugestaoAbastecimento { get; set; }
            public int ControlaValidade { get; set; }
            public int BloquearCompra { get; set; }
            public int BloquearRecebimentoTransferencia { get; set; }
        }
    }
}
