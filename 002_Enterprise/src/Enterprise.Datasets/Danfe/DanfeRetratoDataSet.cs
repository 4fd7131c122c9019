using Enterprise.DB;
using Enterprise.Datasets.Lib;

namespace Enterprise.Datasets.Danfe;

/// <summary>
/// Variante retrato da DANFE (relatório R0053).
/// </summary>
[Relatorio("R0053")]
public class DanfeRetratoDataSet : DanfeDataSetBase
{
    /// <summary>
    /// Portrait keeps the base layout unchanged; only the per-item discount below depends on the
    /// options.
    /// </summary>
    public DanfeRetratoDataSet(EnterpriseDBContext dbContext, int numeroOrdem, int filialOid, DanfeOpcoes opcoes)
        : base(dbContext, numeroOrdem, filialOid, opcoes)
    {
    }

    /// <summary>
    /// O desconto por item segue a opção <c>DestacarDescontoPorItem</c>.
    /// </summary>
    protected override bool DescontoPorItemAtivo => opcoes.DestacarDescontoPorItem;
}
