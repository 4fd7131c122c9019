/*
 * Maps Encargo to the Encargo table keyed by Oid and ties each row to a TipoDocumento through the
 * RTipo column.
 */
using Microsoft.EntityFrameworkCore;
using Enterprise.Models;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Enterprise.Models.Configuration
{
    public class EncargoConfiguration : IEntityTypeConfiguration<Encargo>
    {
        public void Configure(EntityTypeBuilder<Encargo> builder)
        {
            builder.ToTable("Encargo").HasKey(p => p.Oid);
                
            builder.Property(p => p.Oid).HasColumnName("Oid");
            builder.Property(p => p.OidTipoDocumento).HasColumnName("RTipo");
            // OidItem is a plain column; no navigation for the item is configured.
            builder.Property(p => p.OidItem).HasColumnName("RItem");
            builder.Property(p => p.Incidencia).HasColumnName("Incidencia");
            builder.Property(p => p.Oid).HasColumnName("Oid");

            // WithMany() leaves TipoDocumento without a collection back to Encargo, and the
            // foreign key targets TipoDocumento's primary key.
            builder.HasOne(p => p.TipoDocumento).WithMany().HasForeignKey(p => p.OidTipoDocumento);
        }
    }
}
