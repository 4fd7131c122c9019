/*
 * Maps TpoInterferencia to TPOINTERFERENCIA with an application-assigned OID key. It has foreign
 * keys to TpoIntegracao and to Tpo, whose TpoInterferencias collection holds the inverse side.
 */
using Enterprise.Models;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Enterprise.ModelsConfiguration
{
    public class TpoInterferenciaConfiguration : IEntityTypeConfiguration<TpoInterferencia>
    {
        public void Configure(EntityTypeBuilder<TpoInterferencia> builder)
        {
            {

                builder.ToTable("TPOINTERFERENCIA");
                builder.HasKey(a => a.Oid);
                // EF never generates Oid, so the entity must carry its value before insert.
                builder.Property(a => a.Oid).HasColumnName("OID").ValueGeneratedNever();
                builder.Property(a => a.Valor).HasColumnName("VALOR");
                builder.Property(a => a.TpoOid).HasColumnName("RTPO");
                builder.Property(a => a.TpoIntegracaoOid).HasColumnName("RTPOINTEGRACAO");
                // EF expects the database to set IDENT on every insert and update and reads it
                // back after saving.
                builder.Property(a => a.Ident).HasColumnName("IDENT").ValueGeneratedOnAddOrUpdate();
                builder.HasOne(e => e.TpoIntegracao).WithMany().HasForeignKey(e => e.TpoIntegracaoOid);
                builder.HasOne(e => e.Tpo).WithMany(t => t.TpoInterferencias).HasForeignKey(e => e.TpoOid);
            }
        }
    }
}
