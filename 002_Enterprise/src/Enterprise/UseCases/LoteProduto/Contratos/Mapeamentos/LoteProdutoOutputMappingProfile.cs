/*
 * Builds an AutoMapper mapper from the LoteProduto model to LoteProdutoOutput, matching members by
 * name; each call creates a new configuration and mapper.
 */
using AutoMapper;
using Enterprise.Models;

namespace Enterprise.UseCases.LoteProduto.Contratos.Mapeamentos
{
	public class LoteProdutoOutputMappingProfile
	{
		public IMapper ObterLoteProdutoOutputProfile()
		{
			var config = new MapperConfiguration(cfg =>
			{
				cfg.CreateMap<Models.LoteProduto, LoteProdutoOutput>();
			});

			return config.CreateMapper();

		}
	}
}
