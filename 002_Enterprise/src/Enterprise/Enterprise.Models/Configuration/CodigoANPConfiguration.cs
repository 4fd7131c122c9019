/*
 * Maps ANP codes onto the CodigoAnp table, with the code as primary key.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Enterprise.Models.Configuration
{
    public class CodigoANPConfiguration : IEntityTypeConfiguration<CodigoANP>
    {
        public void Configure(EntityTypeBuilder<CodigoANP> builder)
        {
            builder.ToTable("CodigoAnp").HasKey(d => d.Codigo);

            // Precision 9, scale 0 makes the key a whole number of at most nine digits.
            builder.Property(d => d.Codigo).HasColumnName("codigoanp").HasPrecision(9, 0);
            builder.Property(d => d.Descricao).HasColumnName("descricao");
        }
    }
}
