/*
 * Builds an AutoMapper mapper from ReservaLoteProduto to ReservarLoteProdutoOutput, copying
 * members by matching names; each call creates a new configuration and mapper.
 */
using AutoMapper;
using Enterprise.Models;

namespace Enterprise.UseCases.LoteProduto.Contratos.Mapeamentos
{
	public class ReservarLoteProdutoOutputMappingProfile
	{
		public IMapper ObterReservarLoteProdutoOutputProfile()
		{
			var config = new MapperConfiguration(cfg =>
			{
				cfg.CreateMap<ReservaLoteProduto, ReservarLoteProdutoOutput>();
			});

			return config.CreateMapper();

		}
	}
}
