/*
 * Configures and loads a report dataset on top of ContaPagarDataSetBase: the constructor passes
 * its context, filters and parameters to the base and clears ModeloAnalitico, and _Carregar fills
 * Dados through the base's generic loader using the ObjetoFinalContaPagarSintetico row shape.
 */
using Enterprise.DB;
using Enterprise.Datasets.Lib;

namespace Enterprise.Datasets.ContaPagar
{
    [Relatorio("R0046")]
    public class ContaPagarSinteticoDataSet : ContaPagarDataSetBase
    {
        public ContaPagarSinteticoDataSet(EnterpriseDBContext dbContext,
                                          FiltrosAnaliticoSinteticoContaPagar filtros,
                                          ParametrosImutaveis parametrosImutaveis) :
            base(dbContext, filtros, parametrosImutaveis)
        {
            ModeloAnalitico = false;
        }

        public override ResultadoOperacao<ContaPagarDataSetBase> _Carregar()
        {
            Dados = _CarregarDadosPorModelo<ObjetoFinalContaPagarSintetico>();
            // Success is returned whenever the loader returns, so any failure inside it surfaces
            // as an exception rather than a failed result.
            return ResultadoOperacao<ContaPagarDataSetBase>.Sucesso(this);
        }
    }
}
