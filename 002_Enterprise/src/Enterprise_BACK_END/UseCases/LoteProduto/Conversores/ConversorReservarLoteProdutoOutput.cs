/*
 * Maps a lot reservation to its output through the mapping profile. When the lot is known, it adds
 * the lot code and the bitola and tonalidade names, using ConversorLoteProdutoOutput's category
 * lookup.
 */
using Enterprise.DB;
using Enterprise.Models;
using Enterprise.UseCases.LoteProduto.Contratos;
using Enterprise.UseCases.LoteProduto.Contratos.Mapeamentos;

namespace Enterprise.UseCases.LoteProduto.Conversores;

/// <summary>
/// Converte a reserva de lote (ReservaLoteProduto) para ReservarLoteProdutoOutput, completando com o lote, a bitola e a tonalidade.
/// </summary>
public class ConversorReservarLoteProdutoOutput
{
    public ReservarLoteProdutoOutput Converter(ReservaLoteProduto reserva, Models.LoteProduto lote, EnterpriseDBContext dbContext)
    {
        ReservarLoteProdutoOutput output = new ReservarLoteProdutoOutputMappingProfile().ObterReservarLoteProdutoOutputProfile().Map<ReservarLoteProdutoOutput>(reserva);

        // With a null lot, the output keeps only the mapped reservation fields and no category
        // query runs.
        if (lote != null)
        {
            output.Lote = lote.Lote;
            output.DescricaoBitola = ConversorLoteProdutoOutput.ObterDescricaoCategoria(lote.OidBitola, dbContext);
            output.DescricaoTonalidade = ConversorLoteProdutoOutput.ObterDescricaoCategoria(lote.OidTonalidade, dbContext);
        }

        return output;
    }
}
