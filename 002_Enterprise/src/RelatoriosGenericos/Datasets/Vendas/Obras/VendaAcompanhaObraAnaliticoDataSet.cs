/*
 * Report dataset tagged "R0052" that switches its base into analytic mode, then fills Dados
 * through the base loader typed to the analytic result object.
 */
using Enterprise.Datasets.Lib;
using Enterprise.DB;

namespace Enterprise.Datasets.Obras
{
    [Relatorio("R0052")]
    public class VendaAcompanhaObraAnaliticoDataSet : VendaAcompanhaObraDataSetBase
    {
        public VendaAcompanhaObraAnaliticoDataSet(EnterpriseDBContext dbContext, FiltrosVendaAcompanhaObra filtros,
            ParametrosImutaveis parametrosImutaveis) : base(dbContext, filtros, parametrosImutaveis) {
            // This runs after the base constructor, so code inside that constructor still sees the
            // default value.
            ModeloAnalitico = true;
        }

        public override ResultadoOperacao<VendaAcompanhaObraDataSetBase> _Carregar() {
            Dados = _CarregarDadosPorModelo<ObjetoFinalVendaAcompanhaObraAnalitico>();
            return ResultadoOperacao<VendaAcompanhaObraDataSetBase>.Sucesso(this);
        }
    }
}
