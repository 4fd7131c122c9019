/*
 * Report dataset for accounts payable that marks the shared base as analytic at construction and
 * loads its rows as ObjetoFinalContaPagarAnalitico through the base's generic loader.
 */
using System.Dynamic;
using Enterprise.DB;
using Enterprise.Datasets.ContaReceber;
using Enterprise.Datasets.Lib;
using Microsoft.SqlServer.Server;

namespace Enterprise.Datasets.ContaPagar;

[Relatorio("R0045")]
public class ContaPagarAnaliticoDataSet : ContaPagarDataSetBase
{
    public ContaPagarAnaliticoDataSet(EnterpriseDBContext dbContext, FiltrosAnaliticoSinteticoContaPagar filtros,
        ParametrosImutaveis parametrosImutaveis)
        : base(dbContext, filtros, parametrosImutaveis)
    {
        ModeloAnalitico = true;
    }

    public override ResultadoOperacao<ContaPagarDataSetBase> _Carregar()
    {
        // Always returns a success result wrapping this dataset, whatever the loader put into
        // Dados.
        Dados = _CarregarDadosPorModelo<ObjetoFinalContaPagarAnalitico>();
        return ResultadoOperacao<ContaPagarDataSetBase>.Sucesso(this);
    }
}
