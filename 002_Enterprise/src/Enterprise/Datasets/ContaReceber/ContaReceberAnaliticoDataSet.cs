using Enterprise.Datasets.ContaReceber;
using Enterprise.DB;
using Enterprise.Datasets.Lib;

namespace Enterprise.Datasets.ContaReceber;

/// <summary>
/// Analytic receivables report. Rows are loaded as ObjetoFinalContaReceberAnalitico.
/// </summary>
[Relatorio("R0043")]
public class ContaReceberAnaliticoDataSet : ContaReceberDataSetBase
{
    /// <summary>
    /// Construtor.
    /// </summary>
    /// <param name="dbContext">O contexto de banco de dados.</param>
    /// <param name="filtros">Os filtros.</param>
    /// <param name="parametrosImutaveis">Os parâmetros imutáveis do dataset.</param>
    public ContaReceberAnaliticoDataSet(EnterpriseDBContext dbContext, FiltrosAnaliticoSinteticoContaReceber filtros, ParametrosImutaveis parametrosImutaveis)
        : base(dbContext, filtros, parametrosImutaveis)
    {
        // This is set after the base constructor has run, so code in that constructor still sees
        // the earlier value.
        ModeloAnalitico = true;
    }

    /// <inheritdoc/>
    public override ResultadoOperacao<ContaReceberDataSetBase> _Carregar()
    {
        Dados = this._CarregarDadosPorModelo<ObjetoFinalContaReceberAnalitico>();
        // Returns success whenever loading returns without throwing.
        return ResultadoOperacao<ContaReceberDataSetBase>.Sucesso(this);
    }
}
