/*
 * Turns a product volume (packaging) entity into VolumeProdutoOutput, trimming its text fields and
 * copying the date, item number and quantity.
 */
using Enterprise.DB;
using Enterprise.UseCases.Produto.Contratos;

namespace Enterprise.UseCases.Produto.Conversores
{
    /// <summary>
    /// Converte a embalagem (volume) do produto no contrato de saída.
    /// </summary>
    public class ConversorVolumeProdutoOutput
    {
        public VolumeProdutoOutput ConverterObjetoVolumeProdutoEmVolumeProdutoOutput(Enterprise.Models.VolumeProduto volume, EnterpriseDBContext dbContext)
        {
            // A null volume gives null.
            if (volume == null)
                return null;

            // Trimmed text fields stay null when the entity value is null.
            return new VolumeProdutoOutput
            {
                CodigoProduto = volume.CodigoProduto?.Trim(),
                DataCadastro = volume.DataCadastro,
                Descricao = volume.Descricao?.Trim(),
                Identificacao = volume.Identificacao?.Trim(),
                ItemVolume = volume.ItemVolume,
                QuantidadeVolume = volume.QuantidadeVolume,
                TipoVolume = volume.TipoVolume?.Trim()
            };
        }
    }
}
