/*
 * Resolves which VersaoSistema a branch uses by reading its integer version parameter, treating it
 * as the OID of an item and parsing that item's code into the enum. Executar wraps the lookup in a
 * success result and maps exceptions through the shared helper. When a step finds nothing usable,
 * the answer stays NAODEFINIDO.
 */
using Enterprise.DB;
using static Enterprise.Utils.Parametros;

namespace Enterprise.UseCases.Sistema;

public class ObterVersaoSistema
{
    public ResultadoOperacao<ObterVersaoSistemaOutput> Executar(ObterVersaoSistemaInput input, EnterpriseDBContext dbContext)
    {
        try
        {

            var resultado = new ResultadoOperacao<ObterVersaoSistemaOutput>
            {
                Status = StatusOperacao.SUCESSO,
                Resultado = _Executar(input, dbContext)
            };

            return resultado;
        }
        catch (Exception ex)
        {
            return Utils.ObterResultadoOperacaoParaExcecao<ObterVersaoSistemaOutput>.Obter(ex);
        }
    }

    private static ObterVersaoSistemaOutput _Executar(ObterVersaoSistemaInput input, EnterpriseDBContext? dbContext)
    {
        VersaoSistema versao = VersaoSistema.NAODEFINIDO;
        #pragma warning disable CS0618 // Type or member is obsolete
        // The parameter holds an item OID, and 0 comes back when it is missing or not an integer.
        int oidVersao = _ObterParametroVersaoSistemaUtilizada(input.OidFilial, dbContext!);
        #pragma warning restore CS0618 // Type or member is obsolete

        // Only OIDs above 7 are looked up, so smaller values, including 0, leave NAODEFINIDO.
        if (oidVersao > 7)
        {
            var ItemVersao = dbContext!.Itens
                .Where(p => p.Oid == oidVersao)
                .Select(p => p.Codigo)
                .FirstOrDefault();

            if (!string.IsNullOrEmpty(ItemVersao) && !string.IsNullOrWhiteSpace(ItemVersao))
            {
                if (int.TryParse(ItemVersao, out int codigoVersao))
                {
                    // Example: parameter "12" selects item 12, and its Codigo "3" becomes
                    // (VersaoSistema)3. The cast accepts any integer, whether the enum defines it
                    // or not.
                    versao = (VersaoSistema)codigoVersao;
                }
            }
        }

        var resultado = new ObterVersaoSistemaOutput
        {
            VersaoSistema = versao
        };

        return resultado;
    }


    /// <summary>
    /// Obtém a versão do sistema configurada na filial.
    /// </summary>
    /// <param name="oidFilial"></param>
    /// <param name="dbContext"></param>
    [Obsolete("Usar a consulta utilizando o OID do item. Necessario trocar a tela de parametro de inteiro para item. Este metodo e consulta aos parametros serao removidos quando for atualizado na tela de parametros")]
    public static int _ObterParametroVersaoSistemaUtilizada(int oidFilial, EnterpriseDBContext dbContext)
    {
        // The branch OID goes in OidItem, which scopes the parameter lookup to that branch.
        Parametro.ObterParametroInput input = new()
        {
            NomeInterno = NucleoComum.Filial.VERSAO_SISTEMA_UTILIZADA,
            OidItem = oidFilial
        };

        var output = new Parametro.ObterParametros()
            .Executar(input, dbContext, true).Resultado;

        // Resultado may be null, so the null-conditional gives a null string and the method
        // returns 0.
        string? versaoStr = output?.Valor;
        if (versaoStr != null && int.TryParse(versaoStr, out int versao))
        {
            return versao;
        }
        return 0;

    }
}

#region ObterVersaoSistemaInput

public record ObterVersaoSistemaInput
{
    public int OidFilial { get; set; }
}

#endregion // ObterVersaoSistemaInput


#region ObterVersaoSistemaOutput

public record ObterVersaoSistemaOutput
{
    public VersaoSistema VersaoSistema { get; set; }
}

#endregion // ObterVersaoSistemaOutput
