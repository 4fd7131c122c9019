/*
 * Registers the "R0051" report, which reuses VendaAcompanhaObraDataSetBase with the analytical
 * model turned off and loads its rows as ObjetoFinalVendaAcompanhaObraSintetico.
 */
using System.Security.Claims;
using System.Text.Json;
using Enterprise.Datasets.Lib;
using Enterprise.DB;
using Microsoft.AspNetCore.Mvc;

namespace Enterprise.Datasets.Obras;

[Relatorio("R0051")]
public class VendaAcompanhaObraSinteticoDataSet : VendaAcompanhaObraDataSetBase
{
    public VendaAcompanhaObraSinteticoDataSet(
        EnterpriseDBContext dbContext,
        FiltrosVendaAcompanhaObra filtros,
        ParametrosImutaveis parametrosImutaveis
    ) : base(dbContext, filtros, parametrosImutaveis)
    {
        // Set in the constructor, so the flag is already false before any call to _Carregar.
        this.ModeloAnalitico = false;
    }

    public override ResultadoOperacao<VendaAcompanhaObraDataSetBase> _Carregar()
    {
        // This path has no failure case: it stores the loaded rows in Dados and returns this same
        // instance as a success.
        this.Dados = this._CarregarDadosPorModelo<ObjetoFinalVendaAcompanhaObraSintetico>();
        return ResultadoOperacao<VendaAcompanhaObraDataSetBase>.Sucesso(this);
    }
}
