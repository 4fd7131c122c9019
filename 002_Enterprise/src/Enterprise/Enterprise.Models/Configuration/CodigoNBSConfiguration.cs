/*
 * Maps NBS codes onto the CODIGONBS table, keyed by the code, with a description and audit columns
 * recording the last update time and author.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Enterprise.Models.Configuration
{
    public class CodigoNBSConfiguration : IEntityTypeConfiguration<CodigoNBS>
    {
        public void Configure(EntityTypeBuilder<CodigoNBS> builder)
        {
            // The code is the key, so each NBS code is exactly one row.
            builder.ToTable("CODIGONBS")
                .HasKey(a => a.Codigo);

            builder.Property(a => a.Codigo)
                .HasColumnName("Codigo");

            builder.Property(a => a.Descricao)
                .HasColumnName("Descricao");

            builder.Property(a => a.AtualizadoEm)
                .HasColumnName("AtualizadoEm");

            builder.Property(a => a.AtualizadoPor)
                .HasColumnName("AtualizadoPor");
        }
    }
}
