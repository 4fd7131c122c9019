/*
 * Publishes the rows handed over by ComprasPendentesVendaSobEncomendaDataSet as the data of report
 * R0009 without grouping or filtering them.
 */
using System.Collections.Generic;
using Enterprise.DB;
using Enterprise.Datasets.Lib;
using Enterprise.UseCases.CentralDeRelatorios.Filtros.Contratos.Inputs;

namespace Enterprise.Datasets.Compras.ComprasPendentesVendaSobEncomenda;

[Relatorio("R0009")]
public class ComprasPendentesVendaSobEncomendaAnaliticoDataSet : ComprasPendentesVendaSobEncomendaDataSet
{
    public ComprasPendentesVendaSobEncomendaAnaliticoDataSet(EnterpriseDBContext dbContext, FiltrosRelatorioR0009 filtros, ParametrosImutaveis parametrosImutaveis) 
        : base(dbContext, filtros, parametrosImutaveis)
    {
    }
    
    protected override void CarregarDadosDeRetornoDoDataSet(List<ObjetoFinalComprasPendenteSobEncomenda> dados)
    {
        Dados = dados;
    }
}
