/*
 * Builds an AutoMapper mapper that turns the e-commerce product entity and its related entities
 * (SKU, category links, subcategory, department, brand, platform and characteristics) into output
 * contracts. All maps are registered in one configuration. Nested members of the product output,
 * such as Categorias, Marca or CaracteristicaVariacaoUm, are converted through the other maps
 * registered beside it. Each call to the single method builds a new configuration and returns a
 * mapper bound to it.
 */
using AutoMapper;
using Enterprise.Models;

namespace Enterprise.UseCases.ProdutoECommerce.Contratos.Mapeamentos
{
    /// <summary>
    /// Holds no state; everything it produces comes from the method below.
    /// </summary>
    public class ProdutoECommerceOutputMappingProfile
    {
        /// <summary>
        /// Each call builds a separate MapperConfiguration, so mappers from different calls share
        /// nothing. Callers that map many objects can keep and reuse one returned mapper.
        /// </summary>
        public IMapper ObterProdutoECommerceOutputProfile()
        {
            // The pairs registered in this lambda are the only ones the returned mapper knows. The
            // product map relies on the category-link, subcategory, department, brand and
            // characteristic maps further down for its nested members, so removing one of those
            // breaks the product mapping.
            var config = new MapperConfiguration(cfg =>
            {
                // Referencia prefers the product's own value and falls back to the SKU's. For
                // example, a product Referencia of "   " is whitespace, so the SKU's Referencia is
                // used instead. Most SKU-derived members have an explicit null check: with no SKU,
                // the freight and real dimensions, PesoCubicoParaFrete and VendaMinima become 0,
                // Ean becomes empty and ModalidadeFrete becomes null. TipoVariacao is the first
                // variation characteristic's name, or empty if there is none.
                cfg.CreateMap<Enterprise.Models.ProdutoECommerce, ProdutoECommerceOutput>()
                .ForMember(dst => dst.Id, map => map.MapFrom(src => src.Id))
                .ForMember(dst => dst.Codigo, map => map.MapFrom(src => src.Codigo))
                .ForMember(dst => dst.Referencia, map => map.MapFrom(src => !string.IsNullOrWhiteSpace(src.Referencia) ? src.Referencia : src.SkuProdutoECommerce.Referencia))
                .ForMember(dst => dst.CodigoProdutoErp, map => map.MapFrom(src => src.SkuProdutoECommerce.CodigoProduto))
                .ForMember(dst => dst.Titulo, map => map.MapFrom(src => src.Titulo))
                .ForMember(dst => dst.IdSkuECommerce, map => map.MapFrom(src => src.SkuProdutoECommerceId))
                .ForMember(dst => dst.Descricao, map => map.MapFrom(src => src.Descricao))
                .ForMember(dst => dst.Categorias, map => map.MapFrom(src => src.CategoriasProdutoECommerce))
                .ForMember(dst => dst.SubCategoria, map => map.MapFrom(src => src.SubCategoriaECommerce))
                .ForMember(dst => dst.Departamento, map => map.MapFrom(src => src.DepartamentoECommerce))
                .ForMember(dst => dst.Marca, map => map.MapFrom(src => src.MarcaECommerce))
                .ForMember(dst => dst.Modelo, map => map.MapFrom(src => src.Modelo))
                .ForMember(dst => dst.PesoParaFreteKg, map => map.MapFrom(src => src.SkuProdutoECommerce != null ? src.SkuProdutoECommerce.PesoKilos : 0))
                .ForMember(dst => dst.ComprimentoParaFreteCm, map => map.MapFrom(src => src.SkuProdutoECommerce != null ? src.SkuProdutoECommerce.Comprimento : 0))
                .ForMember(dst => dst.AlturaParaFreteCm, map => map.MapFrom(src => src.SkuProdutoECommerce != null ? src.SkuProdutoECommerce.Altura : 0))
                .ForMember(dst => dst.LarguraParaFreteCm, map => map.MapFrom(src => src.SkuProdutoECommerce != null ? src.SkuProdutoECommerce.Largura : 0))
                .ForMember(dst => dst.PesoRealKg, map => map.MapFrom(src => src.SkuProdutoECommerce != null ? src.SkuProdutoECommerce.PesoRealKilos : 0))
                .ForMember(dst => dst.ComprimentoRealCm, map => map.MapFrom(src => src.SkuProdutoECommerce != null ? src.SkuProdutoECommerce.ComprimentoReal : 0))
                .ForMember(dst => dst.AlturaRealCm, map => map.MapFrom(src => src.SkuProdutoECommerce != null ? src.SkuProdutoECommerce.AlturaReal : 0))
                .ForMember(dst => dst.LarguraRealCm, map => map.MapFrom(src => src.SkuProdutoECommerce != null ? src.SkuProdutoECommerce.LarguraReal : 0))
                .ForMember(dst => dst.Ean, map => map.MapFrom(src => src.SkuProdutoECommerce != null ? src.SkuProdutoECommerce.CodigoEan : string.Empty))
                .ForMember(dst => dst.VendaMinima, map => map.MapFrom(src => src.SkuProdutoECommerce != null ? src.SkuProdutoECommerce.MultiplicadorUnidade : 0))
                .ForMember(dst => dst.TipoVariacao, map => map.MapFrom(src => src.CaracteristicaVariacaoUm != null ? src.CaracteristicaVariacaoUm.Nome : string.Empty))
                .ForMember(dst => dst.PesoCubicoParaFrete, map => map.MapFrom(src => src.SkuProdutoECommerce != null ? src.SkuProdutoECommerce.PesoCubico : 0))
                .ForMember(dst => dst.ModalidadeFrete, map => map.MapFrom(src => src.SkuProdutoECommerce != null ? src.SkuProdutoECommerce.ModalidadeFrete : null))
                .ForMember(dst => dst.OidStatusCatalogo, map => map.MapFrom(src => src.OidStatusCatalogo))
                .ForMember(dst => dst.CaracteristicaVariacaoUm, map => map.MapFrom(src => src.CaracteristicaVariacaoUm))
                .ForMember(dst => dst.CaracteristicaVariacaoDois, map => map.MapFrom(src => src.CaracteristicaVariacaoDois))
                .ForMember(dst => dst.CodigoCatalogo, map => map.MapFrom(src => src.CodigoCatalogo));

                // Short variation view of a SKU. ValorVariacao carries only Variacao1, not
                // Variacao2. CodigoCatalogoProdutoCapa is read through the SKU's parent product.
                cfg.CreateMap<Enterprise.Models.SkuProdutoECommerce, VariacaoProdutoCommerceOutput>()
                .ForMember(dst => dst.CodigoProdutoErp, map => map.MapFrom(src => src.CodigoProduto))
                .ForMember(dst => dst.Codigo, map => map.MapFrom(src => src.Codigo))
                .ForMember(dst => dst.Referencia, map => map.MapFrom(src => src.Referencia))
                .ForMember(dst => dst.Nome, map => map.MapFrom(src => src.Nome))
                .ForMember(dst => dst.ValorVariacao, map => map.MapFrom(src => src.Variacao1))
                .ForMember(dst => dst.CodigoCatalogoProdutoCapa, map => map.MapFrom(src => src.ProdutoECommerce.CodigoCatalogo))
                .ForMember(dst => dst.Id, map => map.MapFrom(src => src.Id));


                // Flattens the product-to-category link row. Id, Codigo, Nome and CodigoCatalogo
                // come from the linked category, while Principal comes from the link row itself.
                // The product map's Categorias member is filled from the link collection through
                // this map.
                cfg.CreateMap<Enterprise.Models.ProdutoCategoriaECommerce, CategoriaECommerceOutput>()
                .ForMember(dst => dst.Id, map => map.MapFrom(src => src.CategoriaECommerce.Id))
                .ForMember(dst => dst.Codigo, map => map.MapFrom(src => src.CategoriaECommerce.Codigo))
                .ForMember(dst => dst.Nome, map => map.MapFrom(src => src.CategoriaECommerce.Nome))
                .ForMember(dst => dst.CodigoCatalogo, map => map.MapFrom(src => src.CategoriaECommerce.CodigoCatalogo))
                .ForMember(dst => dst.Principal, map => map.MapFrom(src => src.Principal));

                // Has no explicit member rules, so members are matched by AutoMapper's name
                // conventions. The product map's SubCategoria member uses this.
                cfg.CreateMap<Enterprise.Models.SubCategoriaECommerce, SubCategoriaECommerceOutput>();

                // Matched by name convention; serves the product map's Departamento member.
                cfg.CreateMap<Enterprise.Models.DepartamentoECommerce, DepartamentoECommerceOutput>();

                // Matched by name convention; serves the product map's Marca member.
                cfg.CreateMap<Enterprise.Models.MarcaECommerce, MarcaECommerceOutput>();

                // The product map in this configuration does not reference this pair, but it is
                // available to anyone holding the returned mapper.
                cfg.CreateMap<Enterprise.Models.PlataformaECommerce, PlataformaECommerceOutput>();

                // Full SKU view. It copies the SKU's dimensions and weights one to one, renames
                // CodigoEan to Ean and keeps both Variacao1 and Variacao2. Unlike the product map,
                // it applies no zero or empty defaults here.
                cfg.CreateMap<Enterprise.Models.SkuProdutoECommerce, VariacaoProdutoECommerceCompletoOutput>()
                .ForMember(dst => dst.Id, map => map.MapFrom(src => src.Id))
                .ForMember(dst => dst.Codigo, map => map.MapFrom(src => src.Codigo))
                .ForMember(dst => dst.Referencia, map => map.MapFrom(src => src.Referencia))
                .ForMember(dst => dst.Nome, map => map.MapFrom(src => src.Nome))
                .ForMember(dst => dst.CodigoProduto, map => map.MapFrom(src => src.CodigoProduto))
                .ForMember(dst => dst.PesoKilos, map => map.MapFrom(src => src.PesoKilos))
                .ForMember(dst => dst.Comprimento, map => map.MapFrom(src => src.Comprimento))
                .ForMember(dst => dst.Altura, map => map.MapFrom(src => src.Altura))
                .ForMember(dst => dst.Largura, map => map.MapFrom(src => src.Largura))
                .ForMember(dst => dst.PesoRealKilos, map => map.MapFrom(src => src.PesoRealKilos))
                .ForMember(dst => dst.ComprimentoReal, map => map.MapFrom(src => src.ComprimentoReal))
                .ForMember(dst => dst.AlturaReal, map => map.MapFrom(src => src.AlturaReal))
                .ForMember(dst => dst.LarguraReal, map => map.MapFrom(src => src.LarguraReal))
                .ForMember(dst => dst.Ean, map => map.MapFrom(src => src.CodigoEan))
                .ForMember(dst => dst.Variacao1, map => map.MapFrom(src => src.Variacao1))
                .ForMember(dst => dst.Variacao2, map => map.MapFrom(src => src.Variacao2))
                .ForMember(dst => dst.OidStatusCatalogo, map => map.MapFrom(src => src.OidStatusCatalogo))
                .ForMember(dst => dst.CodigoCatalogoProdutoCapa, map => map.MapFrom(src => src.ProdutoECommerce.CodigoCatalogo))
                .ForMember(dst => dst.CodigoCatalogo, map => map.MapFrom(src => src.CodigoCatalogo));

                // Product as seen from one of its variations. TipoVariacao1 and TipoVariacao2 take
                // the names of the two variation characteristics. Members not listed are matched
                // by name.
                cfg.CreateMap<Enterprise.Models.ProdutoECommerce, ProdutoECommerceDaVariacaoOutput>()
                .ForMember(dst => dst.TipoVariacao1, map => map.MapFrom(src => src.CaracteristicaVariacaoUm.Nome))
                .ForMember(dst => dst.TipoVariacao2, map => map.MapFrom(src => src.CaracteristicaVariacaoDois.Nome))
                .ForMember(dst => dst.OidStatusCatalogo, map => map.MapFrom(src => src.OidStatusCatalogo))
                .ForMember(dst => dst.CodigoCatalogo, map => map.MapFrom(src => src.CodigoCatalogo));

                // CorrespondenteNoCatalogo takes the name of the linked catalog characteristic.
                // This map fills CaracteristicaVariacaoUm and CaracteristicaVariacaoDois on the
                // product output.
                cfg.CreateMap<Enterprise.Models.CaracteristicaECommerce, CaracteristicaECommerceOutput>()
                    .ForMember(dst => dst.CorrespondenteNoCatalogo, map => map.MapFrom(src => src.CaracteristicaCatologo.Nome));

                // Matched by name convention with no explicit member rules.
                cfg.CreateMap<Enterprise.Models.CaracteristicaECommerceCatalogo, CaracteristicaECommerceCatalogoOutput>();

            });
            // The mapper is bound to the configuration built above, so it can only map the pairs
            // registered in that lambda.
            return config.CreateMapper();
        }
    }
}
