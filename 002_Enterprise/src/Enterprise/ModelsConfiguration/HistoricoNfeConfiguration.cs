/*
 * Maps the HistoricoNfe entity to its table for EF Core as a keyless type, naming its columns and
 * giving explicit SQL types for the date and the text.
 */
using Enterprise.Models;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Enterprise.ModelsConfiguration
{
    public class HistoricoNfeConfiguration : IEntityTypeConfiguration<HistoricoNfe>
    {
        public void Configure(EntityTypeBuilder<HistoricoNfe> builder)
        {
            // Because there is no key, EF reads these rows without tracking them and cannot
            // insert, update or delete them through SaveChanges.
            builder.ToTable("HistoricoNfe")
                .HasNoKey();

            builder.Property(h => h.NumeroOrdem)
                .HasColumnName("NumOrd");

            builder.Property(h => h.DataProcessamento)
                .HasColumnName("DataProcessamento")
                .HasColumnType("datetime");

            builder.Property(h => h.Historico)
                .HasColumnName("Historico")
                .HasColumnType("varchar(254)");

            builder.Property(h => h.Usuario)
                .HasColumnName("Usuario");
        }
    }
}
