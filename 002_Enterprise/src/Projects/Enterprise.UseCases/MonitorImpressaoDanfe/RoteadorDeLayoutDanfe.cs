using System;

namespace Enterprise.UseCases.MonitorImpressaoDanfe;

/// <summary>
/// Decide, a partir das flags já lidas, qual layout compor e por qual canal de impressão sai a DANFE
/// (pré-impresso, simplificado, frente e verso, paisagem, retrato) — a Decisao carrega o
/// <see cref="ModeloDanfe"/> composto e seu <see cref="TipoSaidaDanfe"/>.
/// Function pura — sem banco e sem serviço de impressão.
/// </summary>
public static class RoteadorDeLayoutDanfe
{
    /// <summary>
    /// Tipo de impressão "pré-impresso" do <c>TIPOIMPRESSAODANFE</c>: o formato e o Tpo são ignorados.
    /// </summary>
    private const int TipoImpressaoPreImpresso = 1;

    /// <summary>
    /// Trecho do nome da impressora (sem diferenciar maiúsculas) que liga o simplificado ao canal ZPL.
    /// </summary>
    private const string NomeDaImpressoraZebra = "ZEBRA";

    /// <summary>Prefixo de Tpo que liga a impressão frente e verso (Tpo="2...").</summary>
    private const char PrefixoTpoFrenteVerso = '2';

    /// <summary>
    /// Resolve o modelo, o canal de impressão e o relatório a partir das flags de entrada e do leiaute.
    /// </summary>
    public static Decisao Rotear(Entrada entrada)
    {
        // A null input is handled as all-default: empty formato, tipo 0 and no verso, so it ends
        // in the retrato for the default Leiaute value.
        if (entrada == null)
        {
            entrada = new Entrada();
        }

        string formato = (entrada.Formato ?? string.Empty).Trim();

        // Checked first, so pré-impresso wins over any formato, Tpo or leiaute.
        if (entrada.TipoImpressaoDanfe == TipoImpressaoPreImpresso)
        {
            return Montar(ModeloDanfe.PreImpresso, descontoPorItem: false);
        }

        // Exact, case-sensitive comparison after trimming; "s" falls through to the later
        // branches.
        if (formato == "S")
        {
            // Substring match ignoring case: any printer name containing "zebra" in any casing
            // selects the ZPL model.
            bool impressoraZebra = (entrada.Impressora ?? string.Empty)
                .IndexOf(NomeDaImpressoraZebra, StringComparison.OrdinalIgnoreCase) >= 0;

            // The simplificado models skip ComLeiaute, so the resolved leiaute never changes them.
            ModeloDanfe simplificado = impressoraZebra
                ? ModeloDanfe.SimplificadoZebra
                : ModeloDanfe.Simplificado;

            return Montar(simplificado, descontoPorItem: false);
        }

        string tpo = (entrada.Tpo ?? string.Empty).Trim();

        // Needs both the verso file and a Tpo whose first character is '2'; the rest of Tpo is
        // ignored. Checked before formato "2", so frente e verso wins over paisagem.
        if (entrada.ArquivoDoVersoExiste && tpo.Length > 0 && tpo[0] == PrefixoTpoFrenteVerso)
        {
            return Montar(
                ModeloDanfeUtil.ComLeiaute(ModeloDanfe.FrenteVerso, entrada.Leiaute),
                descontoPorItem: false);
        }

        if (formato == "2")
        {
            return Montar(
                ModeloDanfeUtil.ComLeiaute(ModeloDanfe.Paisagem, entrada.Leiaute),
                descontoPorItem: false);
        }

        // Only this branch forwards DestacarDescontoPorItem; every other branch passes false.
        return Montar(
            ModeloDanfeUtil.ComLeiaute(ModeloDanfe.Retrato, entrada.Leiaute),
            descontoPorItem: entrada.DestacarDescontoPorItem);
    }

    /// <summary>
    /// Relatório por modelo: o leiaute atual mantém os relatórios R0053/R0057/R0055 e o da NT 2026.010 usa
    /// R0056/R0058/R0059. O R0002 (simplificado) não tem desdobramento de layout.
    /// </summary>
    public static string CodigoDoRelatorio(ModeloDanfe modelo)
    {
        // SimplificadoZebra and PreImpresso fall to default and get a null report code.
        switch (modelo)
        {
            case ModeloDanfe.Retrato:
                return "R0053";

            case ModeloDanfe.Paisagem:
                return "R0057";

            case ModeloDanfe.FrenteVerso:
                return "R0055";

            case ModeloDanfe.Simplificado:
                return "R0002";

            case ModeloDanfe.RetratoNt2026010:
                return "R0056";

            case ModeloDanfe.PaisagemNt2026010:
                return "R0058";

            case ModeloDanfe.FrenteVersoNt2026010:
                return "R0059";

            default:
                return null;
        }
    }

    /// <summary>
    /// Canal de saída por modelo: o simplificado "Zebra" é o único caso de ZPL, o pré-impresso é texto
    /// matricial e os demais saem por PDF.
    /// </summary>
    public static TipoSaidaDanfe TipoDeSaida(ModeloDanfe modelo)
    {
        switch (modelo)
        {
            case ModeloDanfe.SimplificadoZebra:
                return TipoSaidaDanfe.Zpl;

            case ModeloDanfe.PreImpresso:
                return TipoSaidaDanfe.TextoMatricial;

            default:
                return TipoSaidaDanfe.Pdf;
        }
    }

    /// <summary>
    /// TipoSaida and CodigoRelatorio are derived from the final modelo, so ComLeiaute must already
    /// have been applied for the NT 2026.010 variant to get R0056/R0058/R0059.
    /// </summary>
    private static Decisao Montar(ModeloDanfe modelo, bool descontoPorItem)
    {
        return new Decisao
        {
            Modelo = modelo,
            DestacarDescontoPorItem = descontoPorItem,
            TipoSaida = TipoDeSaida(modelo),
            CodigoRelatorio = CodigoDoRelatorio(modelo)
        };
    }

    /// <summary>
    /// Entrada da bifurcação, com os valores JÁ lidos: formato do parâmetro FORMATODANFE ("S", "2" ou outro
    /// qualquer, inclusive vazio), o TipoImpressaoDanfe, o nome da impressora (para detectar a Zebra), a
    /// existência do arquivo do verso, o Tpo e o leiaute (Atual/Nt2026010).
    /// </summary>
    public record Entrada
    {
        /// <summary>Parâmetro FORMATODANFE: "S" (simplificado), "2" (paisagem) ou qualquer outro (retrato/default).</summary>
        public string Formato { get; init; }

        /// <summary>
        /// Valor de TIPOIMPRESSAODANFE — 1 é o pré-impresso; qualquer outro valor segue o ramo comum do formato.
        /// </summary>
        public int TipoImpressaoDanfe { get; init; }

        /// <summary>Nome da impressora da sessão; um nome que contenha "Zebra" liga o simplificado à ZPL.</summary>
        public string Impressora { get; init; }

        /// <summary>Existe o arquivo do verso — pré-requisito do frente e verso.</summary>
        public bool ArquivoDoVersoExiste { get; init; }

        /// <summary>Tpo: iniciado por "2" liga a frente e verso.</summary>
        public string Tpo { get; init; }

        /// <summary>
        /// Destaque do desconto por item: repassado à Decisao apenas no retrato.
        /// </summary>
        public bool DestacarDescontoPorItem { get; init; }

        /// <summary>
        /// Leiaute resolvido (Atual/Nt2026010) que define a variante de retrato, paisagem e frente e verso.
        /// </summary>
        public LeiauteDanfe Leiaute { get; init; }
    }

    /// <summary>
    /// Decisão de roteamento de uma DANFE: o modelo composto, o canal de impressão e o relatório.
    /// DestacarDescontoPorItem só pode ser true no retrato, quando a entrada o pede.
    /// </summary>
    public record Decisao
    {
        /// <summary>Modelo composto (simplificado, pré-impresso ou variante de leiaute).</summary>
        public ModeloDanfe Modelo { get; init; }

        /// <summary>Liga o destaque do desconto por item. Só no retrato.</summary>
        public bool DestacarDescontoPorItem { get; init; }

        /// <summary>Canal de saída por modelo.</summary>
        public TipoSaidaDanfe TipoSaida { get; init; }

        /// <summary>Relatório por modelo: leiaute atual R0053/R0055/R0057 e NT 2026.010 R0056/R0058/R0059.</summary>
        public string CodigoRelatorio { get; init; }
    }
}
