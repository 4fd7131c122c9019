/*
 * Binds report R000D to a dataset that reuses its base class's loading with the database context,
 * filters and fixed parameters, and declares a record of filter values for this listing.
 */
using Enterprise.Datasets.Lib;
using Enterprise.DB;
using Enterprise.UseCases.CentralDeRelatorios.Filtros.Contratos.Inputs;
using Microsoft.Data.SqlClient;
using Microsoft.EntityFrameworkCore;

namespace Enterprise.Datasets.Compras.ComprasPendentes;

[Relatorio("R000D")]
public class ComprasPendentesAnaliticoDataSet : ComprasPendentesDataSet
{
    public ComprasPendentesAnaliticoDataSet(EnterpriseDBContext dbContext,
        FiltrosRelatorioR000D filtros,
        ParametrosImutaveis parametrosImutaveis) : base(dbContext, filtros, parametrosImutaveis)
    {
    }

    /// <summary>
    /// Assigns the received list itself to Dados, without grouping or trimming, so every row passed
    /// in is returned as is; an empty list gives an empty result.
    /// </summary>
    protected override void CarregarDadosDeRetornoDoDataSet(List<ObjetoFinalComprasPendente> dados) => Dados = dados;
}

public record FiltrosComprasPendentesAnalitico
{
    public string[] Filiais { get; set; }
    public string[] Vendedores { get; set; }
    public int[] Fornecedores { get; set; }
    public string[] Compradores { get; set; }
    /// <summary>
    /// Both bounds are nullable, so either date can stay unset.
    /// </summary>
    public DateTime? DataInicial { get; set; }
    public DateTime? DataFinal { get; set; }
    /// <summary>
    /// These options are typed as strings rather than booleans.
    /// </summary>
    public string ImprimeCustoUltimaCompra { get; set; }
    public string AbaterReservasDeDeposito { get; set; }
    public string ConsiderarPedidosDeTransferencia { get; set; }
    public string OrdemRelatorio { get; set; }
    public string ImprimirDescricaoLonga { get; set; }
}
