using Enterprise.DB;
using Enterprise.Datasets.Lib;

namespace Enterprise.Datasets.Danfe;

/// <summary>
/// Variante retrato da DANFE no layout da NT 2026.010 (relatório R0056).
/// </summary>
[Relatorio("R0056")]
public class DanfeRetratoNt2026010DataSet : DanfeNt2026010DataSetBase
{
    /// <summary>
    /// Portrait in this layout changes nothing in the base except the per-item discount, which
    /// follows the options.
    /// </summary>
    public DanfeRetratoNt2026010DataSet(
        EnterpriseDBContext dbContext,
        int numeroOrdem,
        int filialOid,
        DanfeOpcoes opcoes)
        : base(dbContext, numeroOrdem, filialOid, opcoes)
    {
    }

    /// <summary>
    /// O desconto por item segue a opção <c>DestacarDescontoPorItem</c>.
    /// </summary>
    protected override bool DescontoPorItemAtivo => opcoes.DestacarDescontoPorItem;
}
