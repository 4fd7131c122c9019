/*
 * Maps VolumeProduto to the ITVolumeProduto table for Entity Framework Core, keyed by
 * Identificacao (IDENTIFICACAO). The product code, registration date, volume item, quantity,
 * volume type and description are each bound to their own column.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Enterprise.Models.Configuration
{
    /// <summary>
    /// Configuração da classe <see cref="Models.VolumeProduto"/>.
    /// </summary>
    public class VolumeProdutoConfiguration : IEntityTypeConfiguration<VolumeProduto>
    {
        public void Configure(EntityTypeBuilder<VolumeProduto> builder)
        {
            builder
                .ToTable("ITVolumeProduto")
                .HasKey(d => d.Identificacao);

            builder.Property(d => d.CodigoProduto)
                .HasColumnName("CodPro")
                .HasColumnType("varchar");

            builder.Property(d => d.DataCadastro)
                .HasColumnName("DATA");

            builder.Property(d => d.Identificacao)
                .HasColumnName("IDENTIFICACAO");

            builder.Property(d => d.ItemVolume)
                .HasColumnName("ITEMVOLUME");

            // Precision 13 with scale 3 leaves room for ten digits before the decimal point and
            // three after, for example 1234567890.125.
            builder.Property(d => d.QuantidadeVolume)
                .HasColumnName("QUANTPROD")
                .HasPrecision(13, 3);

            builder.Property(d => d.TipoVolume)
                .HasColumnName("TIPOVOLUME");

            builder.Property(d => d.Descricao)
                .HasColumnName("DESCRICAO");
        }
    }
}
