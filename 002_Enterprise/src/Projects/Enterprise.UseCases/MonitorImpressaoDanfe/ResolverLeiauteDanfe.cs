using System.Linq;
using System.Text.RegularExpressions;
using Enterprise.DB;
using Enterprise.Datasets.Danfe;
using Enterprise.Models;
using Microsoft.EntityFrameworkCore;
using ParametrosFilial = Enterprise.Utils.Parametros.Faturamento.Filial;
using ParametrosEmpresa = Enterprise.Utils.Parametros.SistemaVendas.Empresa;

namespace Enterprise.UseCases.MonitorImpressaoDanfe;

/// <summary>
/// Decide, a partir do número do leiaute resolvido, se a DANFE sai no leiaute antigo ou no da NT 2026.010.
///
/// O núcleo de decisão (Decidir) recebe os valores "crus" já lidos dos parâmetros para ser testável sem banco;
/// a variante com banco (Resolver) faz a resolução do Oid da empresa da filial e as leituras de parâmetro com o
/// LeitorDeParametrosDanfe.
///
/// Regra: lê-se o número do leiaute do parâmetro da FILIAL; se ela não tem valor, fica o parâmetro da EMPRESA.
/// Compara-se o número no início do valor com V001, bastando "maior ou igual" — NÃO exige igualdade exata à
/// versão do leiaute.
/// </summary>
public static class ResolverLeiauteDanfe
{
    /// <summary>
    /// Número da versão do leiaute V001 (NT 2026.010). O valor pode vir como "2026010" ou com um sufixo após o
    /// número — compara-se o número no INÍCIO do valor, sem exigir identidade com a versão do leiaute.
    /// </summary>
    public const int VersaoDaNt2026010 = 2026010;

    /// <summary>
    /// Anchored at the start of the value: "2026010a" yields 2026010, while "V2026010" yields no
    /// match at all.
    /// </summary>
    private const string PadraoDoNumeroNoInicio = @"^\d+";

    /// <summary>
    /// Núcleo puro (sem banco): decide o leiaute a partir das duas versões do leiaute LIDAS dos parâmetros —
    /// a da FILIAL e, se ela estiver vazia, a da EMPRESA.
    /// </summary>
    public static LeiauteDanfe Decidir(string versaoFilial, string versaoEmpresa)
    {
        return Decidir(versaoFilial, versaoEmpresa, out _, out _);
    }

    /// <summary>
    /// Lê as versões do leiaute via LeitorDeParametrosDanfe; a leitura da empresa (via FILIAL.EMPRESAOID) só
    /// ocorre quando a filial vem vazia, sem consulta desnecessária.
    /// </summary>
    public static Decisao Resolver(int filialOid, EnterpriseDBContext dbContext)
    {
        string versaoFilial = LeitorDeParametrosDanfe.LerTexto(
            ParametrosFilial.VERSAO_DA_NFE,
            filialOid,
            dbContext);

        // Stays empty when the filial has a value, so the empresa parameter is never read in that
        // case.
        string versaoEmpresa = string.Empty;

        // Same emptiness rule as Decidir, which trims before checking length, so a blank-only
        // filial value also falls back to the empresa.
        if (string.IsNullOrWhiteSpace(versaoFilial))
        {
            // If no filial row matches, FirstOrDefault yields 0 and that Oid is passed on to the
            // parameter read.
            int empresaOid = dbContext.Filiais
                .AsNoTracking()
                .Where(f => f.Oid == filialOid)
                .Select(f => f.EmpresaOid)
                .FirstOrDefault();

            versaoEmpresa = LeitorDeParametrosDanfe.LerTexto(
                ParametrosEmpresa.VERSAO_NOTA_FISCAL_ELETRONICA,
                empresaOid,
                dbContext);
        }

        LeiauteDanfe leiaute = Decidir(
            versaoFilial,
            versaoEmpresa,
            out string parametro,
            out string valorLido);

        return new Decisao
        {
            Leiaute = leiaute,
            Parametro = parametro,
            ValorLido = valorLido
        };
    }

    /// <summary>
    /// Monta (sem emitir) a linha de log da troca de leiaute: qual leiaute foi para a NumOrd e de onde veio —
    /// parâmetro e valor lido.
    /// </summary>
    public static string MensagemDeLog(int numOrd, Decisao decisao)
    {
        string rotuloLeiaute = decisao.Leiaute == LeiauteDanfe.Nt2026010
            ? "NT 2026.010"
            : "atual";

        return $"NumOrd {numOrd}: leiaute {rotuloLeiaute} ({decisao.Parametro}={decisao.ValorLido}).";
    }

    /// <summary>
    /// Lê-se o número do leiaute do parâmetro da FILIAL; se ela não tem valor, fica o parâmetro da EMPRESA.
    /// Compara-se o número no início do valor com V001, bastando "maior ou igual". Devolve qual parâmetro foi
    /// lido e seu valor em dois parâmetros de saída.
    /// </summary>
    private static LeiauteDanfe Decidir(string versaoFilial, string versaoEmpresa, out string parametro, out string valorLido)
    {
        // Null and blank-only values both count as "no value"; the filial wins only with some
        // non-blank text.
        string valorFilial = (versaoFilial ?? string.Empty).Trim();
        bool leuFilial = valorFilial.Length > 0;

        parametro = leuFilial
            ? ParametrosFilial.VERSAO_DA_NFE
            : ParametrosEmpresa.VERSAO_NOTA_FISCAL_ELETRONICA;

        valorLido = leuFilial
            ? valorFilial
            : (versaoEmpresa ?? string.Empty).Trim();

        // valorLido is never null here. Without leading digits the match value is empty, the parse
        // fails and versao stays 0, which means Atual.
        Match match = Regex.Match(valorLido, PadraoDoNumeroNoInicio);
        // A failed parse, including a digit run too long for long, leaves versao at 0 and so
        // selects the current leiaute.
        long.TryParse(match.Value, out long versao);

        // Only "at least" is required: "2026010" and "2026011" both give Nt2026010, "3" gives
        // Atual.
        if (versao < VersaoDaNt2026010)
        {
            return LeiauteDanfe.Atual;
        }

        return LeiauteDanfe.Nt2026010;
    }

    /// <summary>
    /// Decisão de leiaute de uma DANFE: qual parâmetro foi lido e o valor lido.
    /// </summary>
    public record Decisao
    {
        /// <summary>Leiaute resolvido para a NumOrd desta Decisao.</summary>
        public LeiauteDanfe Leiaute { get; init; }

        /// <summary>Nome do parâmetro de onde veio o valor: VERSAO_DA_NFE (filial) ou VERSAO_NOTA_FISCAL_ELETRONICA (empresa).</summary>
        public string Parametro { get; init; }

        /// <summary>Valor lido do parâmetro (já "aparado"); pode ser string vazia se não houver valor.</summary>
        public string ValorLido { get; init; }
    }
}
