/*
 * Looks up products together with their per-branch stock settings, filtered by any mix of product
 * codes, branch codes, supplier ids and product class, and returns them as flat rows sorted by
 * product, branch and description. Executar validates the input first, then builds one LINQ query
 * over the EF Core context that left-joins products to branch stock items. It narrows that query
 * with each supplied filter, then projects and materialises it. A validation failure becomes a
 * failure result with code E000A, and any exception thrown inside the try block is turned into a
 * result by ObterResultadoOperacaoParaExcecao instead of propagating.
 */
using Enterprise.DB;
using Enterprise.Utils;
using Enterprise.Validacoes;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Enterprise.UseCases.Produto
{
    public class BuscarDadosMixProdutosFilial : IBuscarDadosMixProdutosFilial
    {
        /// <summary>
        /// Returns a failure when validation fails, otherwise a success wrapping the rows; the
        /// dbContext is only read here and is not disposed, so the caller owns its lifetime.
        /// </summary>
        public ResultadoOperacao<Output> Executar(Input input, EnterpriseDBContext dbContext)
        {
            try
            {
                if (!_ExecutarValidacoes(input, out var erroSistema))
                    return ResultadoOperacao<Output>.Falha(erroSistema);

                var output = _ContinuarAposValidacoes(input, dbContext);

                return ResultadoOperacao<Output>.Sucesso(output);
            }
            catch (Exception e)
            {
                return ObterResultadoOperacaoParaExcecao<Output>.Obter(e);
            }
        }

        /// <summary>
        /// Accepts only a non-null input with at least one filter set, so an input whose three
        /// lists are all null or empty and whose class is blank or whitespace is rejected before
        /// any query runs. The pipeline's message is placed into the E000A text under the %mensagem
        /// key.
        /// </summary>
        private static bool _ExecutarValidacoes(Input input, out ErroSistema erroSistema)
        {
            var resultadoValidacao = new PipelineValidacoes<Input>(input)
                .Adicionar(p => p != null, "Dados de entrada inválidos.")
                .Adicionar(p => ((p.CodigosProdutos?.Count > 0) || (p.CodigosFiliais?.Count > 0) || (p.FornecedoresOid?.Count > 0) || !string.IsNullOrWhiteSpace(p.ClasseProduto)), "Informe ao menos um filtro.")
                .Executar();

            if (!resultadoValidacao.DadosValidos)
            {
                erroSistema = new ErroSistema
                {
                    CodigoErro = "E000A",
                    Mensagem = new Erros.ObterMensagemErro().Executar("E000A", new Dictionary<string, string>()
                    {
                        ["%mensagem"] = resultadoValidacao.Mensagem!
                    })
                };
                return false;
            }

            // On success erroSistema carries no meaning; it is set to null with the null-forgiving
            // operator only to satisfy the out parameter.
            erroSistema = null!;
            return true;
        }

        private static Output _ContinuarAposValidacoes(Input input, EnterpriseDBContext dbContext)
        {
            // The second from with DefaultIfEmpty makes this a left join: a product with stock
            // items in three branches yields three rows, and a product with none yields one row
            // whose ItemFilialEstoque is null.
            var query = from produto in dbContext.Produtos
                        from itemFilial in dbContext.ItensFiliaisEstoque.Where(p => p.CodigoProduto == produto.Codigo).DefaultIfEmpty()
                        select new
                        {
                            Produto = produto,
                            ItemFilialEstoque = itemFilial
                        };

            // With product codes given, only those products are kept; otherwise a row is kept when
            // it has no stock item or its stock item has a non-empty product code.
            if (input.CodigosProdutos?.Count > 0)
                query = query.Where(p => input.CodigosProdutos.Contains(p.Produto.Codigo));
            else
                query = query.Where(p => p.ItemFilialEstoque == null || !string.IsNullOrEmpty(p.ItemFilialEstoque.CodigoProduto));

            // The branch filter reads CodigoFilial from the joined item, so rows with no stock
            // item carry no branch code and cannot match the list.
            if (input.CodigosFiliais?.Count > 0)
                query = query.Where(p => input.CodigosFiliais.Contains(p.ItemFilialEstoque.CodigoFilial));
            else
                query = query.Where(p => p.ItemFilialEstoque == null || !string.IsNullOrEmpty(p.ItemFilialEstoque.CodigoFilial));

            // Compares the product's supplier column with the list, so products without a supplier
            // do not match.
            if (input.FornecedoresOid?.Count > 0)
                query = query.Where(p => input.FornecedoresOid.Contains(p.Produto.OidFornecedor.Value));

            // The comparison is exact, and neither side is trimmed before comparing, unlike the
            // trimmed ClasseProduto in the projection below.
            if (!string.IsNullOrWhiteSpace(input.ClasseProduto))
                query = query.Where(p => p.Produto.ClasseProduto == input.ClasseProduto);

            // The projection is translated into the query, and TrimEnd strips trailing spaces from
            // text columns. For a product with no stock item every branch field comes back null,
            // which is why those OutputItem properties are nullable. FornecedorOid falls back to 0
            // when the product has no supplier. Rows are ordered by product code, then branch
            // code, then description.
            var produtos = query.Select(p => new OutputItem
            {
                CodigoProduto = p.Produto.Codigo,
                Referencia = p.Produto.Referencia.TrimEnd(),
                Descricao = p.Produto.Complemento.DescricaoLonga.TrimEnd(),
                ClasseProduto = p.Produto.ClasseProduto.TrimEnd(),
                FornecedorOid = p.Produto.OidFornecedor ?? 0,
                CodigoFilial = p.ItemFilialEstoque.CodigoFilial,
                NomeFilial = p.ItemFilialEstoque.Filial.Nome.TrimEnd(),
                EstoqueMinimo = p.ItemFilialEstoque.QuantidadeEstoqueMinimo,
                EstoqueMaximo = p.ItemFilialEstoque.QuantidadeEstoqueMaximo,
                LoteEconomico = p.ItemFilialEstoque.LoteEconomico,
                SaldoMinimoEstoque = p.ItemFilialEstoque.SaldoMinimoEstoque,
                QuantidadeMinimaCompra = p.ItemFilialEstoque.QuantidadeMinimaCompra,
                QuantidadeMinimaVenda = p.ItemFilialEstoque.VendaMinima,
                Localizacao = p.ItemFilialEstoque.Localizacao.TrimEnd(),
                TipoEntrega = p.ItemFilialEstoque.TipoEntrega.TrimEnd(),
                ControlaLote = p.ItemFilialEstoque.ControlaLote,
                ParticipaSugestaoCompras = p.ItemFilialEstoque.ParticipaSugestaoCompras,
                BloqueiaEntregaFutura = p.ItemFilialEstoque.BloqueiaEntregaFutura,
                BloqueiaSolicitacaoTransferencia = p.ItemFilialEstoque.BloqueiaSolicitacaoTransferencia,
                BloquearVenda = p.ItemFilialEstoque.BloquearVenda,
                BloqueiaReservaLote = p.ItemFilialEstoque.BloqueiaReservaLote,
                BloqueiaSugestaoAbastecimento = p.ItemFilialEstoque.BloqueiaSugestaoAbastecimento,
                ControlaValidade = p.ItemFilialEstoque.ControlaValidade,
                BloquearCompra = p.ItemFilialEstoque.BloquearCompra,
                BloquearRecebimentoTransferencia = p.ItemFilialEstoque.BloquearRecebimentoTransferencia,
            })
            .OrderBy(p => p.CodigoProduto)
            .ThenBy(p => p.CodigoFilial)
            .ThenBy(p => p.Descricao)
            .ToList();

            return new Output
            {
                Produtos = produtos
            };
        }

        /// <summary>
        /// Every filter that is set is combined with the others, so a row must match all of them.
        /// </summary>
        public record Input
        {
            public List<string>? CodigosProdutos { get; set; }
            public List<string>? CodigosFiliais { get; set; }
            public List<int>? FornecedoresOid { get; set; }
            public string? ClasseProduto { get; set; }
        }

        public record Output
        {
            /// <summary>
            /// On success this holds the materialised list, which is empty when no row matches.
            /// </summary>
            public List<OutputItem>? Produtos { get; set; }
        }

        /// <summary>
        /// One row per product and branch stock item pair, or one row with null branch fields for a
        /// product with no stock item.
        /// </summary>
        public record OutputItem
        {
            public string CodigoProduto { get; set; } = null!;
            public string? Referencia { get; set; }
            public string? Descricao { get; set; }
            public string? ClasseProduto { get; set; }
            public int FornecedorOid { get; set; }
            public string? CodigoFilial { get; set; }
            public string? NomeFilial { get; set; }
            public decimal? EstoqueMinimo { get; set; }
            public decimal? EstoqueMaximo { get; set; }
            public decimal? LoteEconomico { get; set; }
            public decimal? SaldoMinimoEstoque { get; set; }
            public decimal? QuantidadeMinimaCompra { get; set; }
            public decimal? QuantidadeMinimaVenda { get; set; }
            public string? Localizacao { get; set; }
            public string? TipoEntrega { get; set; }
            public bool? ControlaLote { get; set; }
            public bool? ParticipaSugestaoCompras { get; set; }
            public bool? BloqueiaEntregaFutura { get; set; }
            public bool? BloqueiaSolicitacaoTransferencia { get; set; }
            public bool? BloquearVenda { get; set; }
            public bool? BloqueiaReservaLote { get; set; }
            public bool? BloqueiaSugestaoAbastecimento { get; set; }
            public bool? ControlaValidade { get; set; }
            public bool? BloquearCompra { get; set; }
            public bool? BloquearRecebimentoTransferencia { get; set; }
        }
    }
}
