/*
 * Converts a lot into its output contract through the mapping profile, then attaches the given
 * movements and looks up the bitola and tonalidade names. ObterDescricaoCategoria is shared with
 * the reservation converter.
 */
using Enterprise.DB;
using Enterprise.Models;
using Enterprise.UseCases.LoteProduto.Contratos;
using Enterprise.UseCases.LoteProduto.Contratos.Mapeamentos;

namespace Enterprise.UseCases.LoteProduto.Conversores;

/// <summary>
/// Converte o lote (LoteProduto) com suas movimentações para LoteProdutoOutput, com as descrições de bitola e tonalidade.
/// </summary>
public class ConversorLoteProdutoOutput
{
    public LoteProdutoOutput Converter(Models.LoteProduto lote, List<MovimentacaoLoteProduto> movimentacoesLote, EnterpriseDBContext dbContext)
    {
        // A new profile is built on every call; the movements and descriptions are set after
        // mapping, so they override whatever the profile assigned.
        LoteProdutoOutput output = new LoteProdutoOutputMappingProfile().ObterLoteProdutoOutputProfile().Map<LoteProdutoOutput>(lote);

        output.MovimentacoesLote = movimentacoesLote;
        output.DescricaoBitola = ObterDescricaoCategoria(lote.OidBitola, dbContext);
        output.DescricaoTonalidade = ObterDescricaoCategoria(lote.OidTonalidade, dbContext);

        return output;
    }

    /// <summary>
    /// Returns the trimmed category name, or null when no category has that oid.
    /// </summary>
    public static string ObterDescricaoCategoria(int oidCategoria, EnterpriseDBContext dbContext)
        => dbContext.Categorias.Where(x => x.Oid == oidCategoria).Select(x => x.Nome).FirstOrDefault()?.Trim();
}
