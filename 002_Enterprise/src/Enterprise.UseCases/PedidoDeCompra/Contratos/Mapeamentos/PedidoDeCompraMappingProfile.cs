/*
 * Builds an AutoMapper mapper that turns purchase-order models into the output types in the
 * Contratos namespace. Every call creates a new configuration and a new mapper from it. Most maps
 * fill destination members from same-named source members, and the order observation is the one
 * member built from custom text.
 */
using AutoMapper;
using Enterprise.Models;
using Enterprise.UseCases.PedidoDeCompra.Contratos;

namespace Enterprise.UseCases.PedidoDeCompra.Contratos.Mapeamentos
{
    public class PedidoDeCompraMappingProfile
    {
        public IMapper ObterPedidoDeCompraProfile()
        {
            var mapperConfiguration = new MapperConfiguration(cfg =>
            {
                cfg.CreateMap<Enterprise.Models.PedidoFornecedor, PedidoDeCompraOutput>()
                    .ForMember(dst => dst.Observacao, map => map.MapFrom(src => string.Format("{0} {1} {2}", src.Observacao, src.Observacao2, src.Observacao3)));
                cfg.CreateMap<ItemPedidoFornecedor, ItemPedidoFornecedorOutput>();
                cfg.CreateMap<Composicao, ComposicaoOutput>();
                cfg.CreateMap<PrevisaoFornecedor, ParcelasFornecedorOutput>();
                cfg.CreateMap<PrevisaoFluxo, PrevisaoFluxoOutput>();
            });

            // The mapper takes all five maps registered above.
            var mapper = mapperConfiguration.CreateMapper();
            return mapper;
        }
    }
}
