/*
 * Builds a ProdutoETLOutput from a Produto entity and the ETL input that produced it. The origin
 * identifier comes from the input, and almost every other field is copied from the product or its
 * Complemento. The technical text is looked up by product code in a separate ProdutosGesCad table
 * through the given DbContext. Unlike the other converters, this class has instance methods, so a
 * caller first creates an instance and then converts.
 */
using Enterprise.DB;
using Enterprise.Models;
using Enterprise.UseCases.ETL.Contratos;
using System.Linq;

namespace Enterprise.UseCases.ETL.Conversores
{
    using Enterprise.Models; // aqui dentro: as entidades vêm antes dos namespaces Enterprise.UseCases.Pessoa, .Produto, .Filial...
    public class ConversorProdutoETLOutput
    {
        /// <summary>
        /// produto.Complemento is read without a null check, so the product must come with its
        /// Complemento loaded. dbContext must be usable, because the technical-text lookup runs a
        /// query.
        /// </summary>
        public ProdutoETLOutput ConverterObjetoProdutoEmProdutoETLOutput(Produto produto, CadastrarProdutoETLInput dados, EnterpriseDBContext dbContext)
        {
            // Only IdentificadorProdutoOrigem comes from dados, and every other field comes from
            // the entity. DigitarQuantidadeItensNoCaixa is cast to int, and ExportaSite is exposed
            // under the name VendidoNoSite.
            var contratoProduto = new ProdutoETLOutput
            {
                IdentificadorProdutoOrigem = dados.IdentificadorProdutoOrigem,                
                CodigoProduto = produto.Codigo,
                DescricaoCurta = produto.DescricaoCurta,
                ClasseProduto = produto.ClasseProduto,
                AliquotaCofins = produto.AliquotaCofins,
                AliquotaPis = produto.AliquotaPis,
                Bloqueado = produto.Bloqueado,
                CodigoClassificacaoFiscal = produto.CodigoClassificacaoFiscal,
                CodigoComprador = produto.CodigoComprador,
                CodigoMensagem = produto.CodigoMensagem,
                CodigoNCM = produto.CodigoNCM,
                ConfereProduto = produto.ConfereProduto,
                DataCadastro = produto.DataCadastro,
                DigitoVerificador = produto.DigitoVerificador,
                FatorConversao = produto.FatorConversao,
                FatorConversao3 = produto.FatorConversao3,
                MargemLucro = produto.MargemLucro,
                Modelo = produto.Modelo,
                OidDisponibilidade = produto.OidDisponibilidade,
                OidFornecedor = produto.OidFornecedor,
                Origem = produto.Origem,
                PercentualBaseICMS = produto.PercentualBaseICMS,
                PesoUnitario = produto.PesoUnitario,
                PrecoVenda = produto.PrecoVenda,
                Referencia = produto.Referencia,
                Serie = produto.Serie,
                Status = produto.Status,
                Status2 = produto.Status2,
                Status3 = produto.Status3,
                Status4 = produto.Status4,
                Status5 = produto.Status5,
                Tipo = produto.Tipo,
                TipoEtiqueta = produto.TipoEtiqueta,
                Unidade1 = produto.Unidade1,
                Unidade2 = produto.Unidade2,
                Unidade3 = produto.Unidade3,
                VendaSemQuantidadeDisponivel = produto.VendaSemQuantidadeDisponivel,

                DescricaoLonga                  = produto.Complemento.DescricaoLonga,
                CodigoProdutoNoFabricante       = produto.Complemento.CodigoProdutoNoFabricante,
                BloqueiaCadastroECommerce       = produto.Complemento.BloqueiaCadastroECommerce,
                UnidadePreferencialCompra       = produto.Complemento.UnidadePreferencialCompra,
                PesoBruto                       = produto.Complemento.PesoBruto,
                VendaMinima                     = produto.Complemento.VendaMinima,
                CodigoCEST                      = produto.Complemento.CodigoCEST,
                CodigoBeneficioFiscal           = produto.Complemento.CodigoBeneficioFiscal,
                CodigoFilialRetiradaPreferencial= produto.Complemento.CodigoFilialRetiradaPreferencial,
                OidFilialRetiraDefault          = produto.Complemento.OidFilialRetiraDefault,
                TipoEntrega                     = produto.Complemento.TipoEntrega,
                DigitarQuantidadeItensNoCaixa   = (int)produto.Complemento.DigitarQuantidadeItensNoCaixa,
                OidSistemaTintometrico          = produto.Complemento.OidSistemaTintometrico,
                TipoComponenteTintometrico      = produto.Complemento.TipoComponenteTintometrico,
                CodigoComponenteTintometrico    = produto.Complemento.CodigoComponenteTintometrico,
                CodigoEmbalagemTintometrico     = produto.Complemento.CodigoEmbalagemTintometrico,
                VendidoNoSite                   = produto.Complemento.ExportaSite,
                MetodoCalculoFrete              = produto.Complemento.MetodoCalculoFrete,

                TextoTecnico = _ObterTextoTecnicoProduto(produto.Codigo, dbContext)
            };

            return contratoProduto;
        }

        /// <summary>
        /// Returns the product's technical text from ProdutosGesCad, split over ten columns, joined
        /// into one string.
        /// </summary>
        private string _ObterTextoTecnicoProduto(string codigoProduto, EnterpriseDBContext dbContext)
        {
            // SingleOrDefault throws if more than one ProdutosGesCad row has this code. With no
            // match it gives null.
            var produto = dbContext.ProdutosGesCad.Where(x => x.CodigoProduto == codigoProduto).SingleOrDefault();

            // The ten parts are joined directly, except that one space is placed between the fifth
            // and sixth. Null parts add nothing, so five null parts on each side give a single
            // space.
            if (produto != null)
                return $"{produto.TextoTecnico}{produto.TextoTecnico2}{produto.TextoTecnico3}{produto.TextoTecnico4}{produto.TextoTecnico5} {produto.TextoTecnico6}{produto.TextoTecnico7}{produto.TextoTecnico8}{produto.TextoTecnico9}{produto.TextoTecnico10}";

            // With no matching row, the product gets an empty technical text rather than null.
            return string.Empty;
        }
    }
}
