/*
 * Builds ProdutoOutput from a product and its complement. Main fields come straight from the
 * product. The complement comes from the loaded navigation or a query by product code. Complement
 * fields are set only when one exists. The technical text is built from a separate table row for
 * the same product code.
 */
using System.Linq;
using Enterprise.DB;
using Enterprise.UseCases.Produto.Contratos;

namespace Enterprise.UseCases.Produto.Conversores
{
    /// <summary>
    /// Converte o produto (PRODUTOCAD + complemento + texto técnico) no contrato de saída.
    /// </summary>
    public class ConversorProdutoOutput
    {
        public ProdutoOutput ConverterObjetoProdutoEmProdutoOutput(Enterprise.Models.Produto produto, EnterpriseDBContext dbContext)
        {
            // A null product gives null, so callers must handle a null result.
            if (produto == null)
                return null;

            // The navigation is used when it is loaded. Otherwise one query by Codigo fetches the
            // complement, and if none is found the complement fields are left unset.
            var complemento = produto.Complemento
                ?? dbContext.ProdutosComplemento.Where(c => c.CodigoProduto == produto.Codigo).FirstOrDefault();

            // TextoTecnico triggers its own query each time a product is converted.
            var saida = new ProdutoOutput
            {
                CodigoProduto = produto.Codigo,
                ClasseProduto = produto.ClasseProduto,
                DescricaoCurta = produto.DescricaoCurta,
                Referencia = produto.Referencia,
                OidFornecedor = produto.OidFornecedor,
                Modelo = produto.Modelo,
                Tipo = produto.Tipo,
                Serie = produto.Serie,
                OidDisponibilidade = produto.OidDisponibilidade,
                Unidade1 = produto.Unidade1,
                Unidade2 = produto.Unidade2,
                Unidade3 = produto.Unidade3,
                FatorConversao = produto.FatorConversao,
                FatorConversao3 = produto.FatorConversao3,
                PrecoVenda = produto.PrecoVenda,
                DataCadastro = produto.DataCadastro,
                PesoUnitario = produto.PesoUnitario,
                MargemLucro = produto.MargemLucro,
                CodigoMensagem = produto.CodigoMensagem,
                CodigoClassificacaoFiscal = produto.CodigoClassificacaoFiscal,
                PercentualBaseICMS = produto.PercentualBaseICMS,
                AliquotaPis = produto.AliquotaPis,
                AliquotaCofins = produto.AliquotaCofins,
                Origem = produto.Origem,
                CodigoNCM = produto.CodigoNCM,
                CodigoComprador = produto.CodigoComprador,
                Status = produto.Status,
                Status2 = produto.Status2,
                Status3 = produto.Status3,
                Status4 = produto.Status4,
                Status5 = produto.Status5,
                TipoEtiqueta = produto.TipoEtiqueta,
                VendaSemQuantidadeDisponivel = produto.VendaSemQuantidadeDisponivel,
                ConfereProduto = produto.ConfereProduto,
                Bloqueado = produto.Bloqueado,
                DigitoVerificador = produto.DigitoVerificador,
                TextoTecnico = _ObterTextoTecnicoProduto(produto.Codigo, dbContext)
            };

            // Without a complement, DescricaoLonga and the other fields below keep their default
            // values.
            if (complemento != null)
            {
                saida.DescricaoLonga = complemento.DescricaoLonga;
                saida.CodigoProdutoNoFabricante = complemento.CodigoProdutoNoFabricante;
                saida.BloqueiaCadastroECommerce = complemento.BloqueiaCadastroECommerce;
                saida.BloqueiaDevolucao = complemento.BloqueiaDevolucao;
                saida.UnidadePreferencialCompra = complemento.UnidadePreferencialCompra;
                saida.PesoBruto = complemento.PesoBruto;
                saida.VendaMinima = complemento.VendaMinima;
                saida.CodigoCEST = complemento.CodigoCEST;
                saida.CodigoBeneficioFiscal = complemento.CodigoBeneficioFiscal;
                saida.CodigoFilialRetiradaPreferencial = complemento.CodigoFilialRetiradaPreferencial;
                saida.OidFilialRetiraDefault = complemento.OidFilialRetiraDefault;
                saida.TipoEntrega = complemento.TipoEntrega;
                // Explicit cast to int. The complement's own type for this field differs from the
                // output's.
                saida.DigitarQuantidadeItensNoCaixa = (int)complemento.DigitarQuantidadeItensNoCaixa;
                saida.OidSistemaTintometrico = complemento.OidSistemaTintometrico;
                saida.TipoComponenteTintometrico = complemento.TipoComponenteTintometrico;
                saida.CodigoComponenteTintometrico = complemento.CodigoComponenteTintometrico;
                saida.CodigoEmbalagemTintometrico = complemento.CodigoEmbalagemTintometrico;
                saida.CodigoColecaoTintometrico = complemento.CodigoColecaoTintometrico;
                saida.VendidoNoSite = complemento.ExportaSite;
                saida.MetodoCalculoFrete = complemento.MetodoCalculoFrete;
            }

            return saida;
        }

        /// <summary>
        /// Concatenates the ten technical text columns of the matching row. SingleOrDefault throws
        /// if more than one row has this product code.
        /// </summary>
        private static string _ObterTextoTecnicoProduto(string codigoProduto, EnterpriseDBContext dbContext)
        {
            var produto = dbContext.ProdutosGesCad.Where(x => x.CodigoProduto == codigoProduto).SingleOrDefault();

            // Null parts become empty in interpolation. One space is always placed between parts
            // five and six, so "AB" in part one and "CD" in part six give "AB CD".
            if (produto != null)
                return $"{produto.TextoTecnico}{produto.TextoTecnico2}{produto.TextoTecnico3}{produto.TextoTecnico4}{produto.TextoTecnico5} {produto.TextoTecnico6}{produto.TextoTecnico7}{produto.TextoTecnico8}{produto.TextoTecnico9}{produto.TextoTecnico10}";

            // No matching row gives an empty string rather than null.
            return string.Empty;
        }
    }
}
