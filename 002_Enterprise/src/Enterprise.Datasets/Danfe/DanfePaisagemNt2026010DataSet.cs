/*
 * Supplies the landscape pieces of the NT 2026.010 layout to DanfeNt2026010DataSetBase, which
 * calls back into the overrides below. CompletarParametros reads the note dictionary to add date,
 * time, volume, weight and reprint values, and CompletarItem completes each JSON item from its SQL
 * row. DescontoPorItemAtivo fixes the per-item discount setting for this layout.
 */
using System.Collections.Generic;
using Enterprise.DB;
using Enterprise.Datasets.Lib;

namespace Enterprise.Datasets.Danfe;

/// <summary>
/// Variante paisagem da DANFE no layout da NT 2026.010 (relatório R0058).
/// </summary>
[Relatorio("R0058")]
public class DanfePaisagemNt2026010DataSet : DanfeNt2026010DataSetBase
{
    public DanfePaisagemNt2026010DataSet(
        EnterpriseDBContext dbContext,
        int numeroOrdem,
        int filialOid,
        DanfeOpcoes opcoes)
        : base(dbContext, numeroOrdem, filialOid, opcoes)
    {
    }

    /// <summary>
    /// Always off, so opcoes.DestacarDescontoPorItem is ignored, whereas the portrait NT 2026.010
    /// variant follows it.
    /// </summary>
    protected override bool DescontoPorItemAtivo => false;

    /// <summary>
    /// Parâmetros exclusivos do layout paisagem: data e hora, volumes, pesos com três casas
    /// decimais e rótulo de reimpressão.
    /// </summary>
    protected override void CompletarParametros(Dictionary<string, object> nota)
    {
        // The exit date and the exit time are both derived from the emission field dEmi.
        P("DataSaida", FormatadoresDanfe.FormatarData(nota["dEmi"]));
        P("HoraSaida", FormatadoresDanfe.FormatarHora(nota["dEmi"]));
        P("ImprimeDataSaida", "S");
        P("QuantidadeVolumes", FormatadoresDanfe.FormatarInteiroSimples(nota["QVol"]));
        // PesoBruto and PesoLiquido keep three decimal places.
        P("PesoBruto", FormatadoresDanfe.FormatarNumero(nota["Pesob"], 3));
        P("PesoLiquido", FormatadoresDanfe.FormatarNumero(nota["Pesol"], 3));
        P("AjusteTransfCreditoIcms", "N");
        P("RotuloReimpressao", SimNao(ImprimirReimpressaoDadosAdicionais()));
    }

    protected override void CompletarItem(Dictionary<string, object> itemDoJson, Dictionary<string, object> linhaSql)
    {
        itemDoJson["CstCsosn"] = CstDanfeDoItem(linhaSql);
        // The unit is read from uCom, trimmed and then passed through SanitizarParaCp1252.
        itemDoJson["Unidade"] = FormatadoresDanfe.SanitizarParaCp1252(FormatadoresDanfe.Aparar(linhaSql["uCom"]));
        // The taxable quantity and unit value are blanked for every item.
        itemDoJson["QuantidadeTributavel"] = string.Empty;
        itemDoJson["ValorUnitarioTributavel"] = string.Empty;
    }
}
