/*
 * Builds the synthetic accounts-receivable report tagged R0044 on top of ContaReceberDataSetBase.
 * The constructor turns ModeloAnalitico off before any load, and _Carregar fills Dados with rows
 * typed as ObjetoFinalContaReceberSintetico.
 */
using Enterprise.DB;
using Enterprise.Datasets.Lib;

namespace Enterprise.Datasets.ContaReceber
{
    [Relatorio("R0044")]
    public class ContaReceberSinteticoDataSet : ContaReceberDataSetBase
    {
      public ContaReceberSinteticoDataSet(EnterpriseDBContext dbContext, FiltrosAnaliticoSinteticoContaReceber filtros, ParametrosImutaveis parametrosImutaveis)
      :base(dbContext,filtros,parametrosImutaveis)
      {
        this.ModeloAnalitico = false;//para realizar a Order By do SP
      }
      public override ResultadoOperacao<ContaReceberDataSetBase> _Carregar()
      { 
        // Success is returned whenever this load does not throw.
        this.Dados = this._CarregarDadosPorModelo<ObjetoFinalContaReceberSintetico>();
        return ResultadoOperacao<ContaReceberDataSetBase>.Sucesso(this);
      }
    }
}
