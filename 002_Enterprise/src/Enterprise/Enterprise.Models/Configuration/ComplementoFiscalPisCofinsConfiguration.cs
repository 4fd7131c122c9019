/*
 * Maps PIS/COFINS fiscal complements onto ComplementoFiscalPisCofins, keyed by Oid, with each row
 * carrying the OidDocumento and OidInsumo references.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Enterprise.Models.Configuration
{
    public class ComplementoFiscalPisCofinsConfiguration : IEntityTypeConfiguration<ComplementoFiscalPisCofins>
    {
        public void Configure(EntityTypeBuilder<ComplementoFiscalPisCofins> builder)
        {
            builder.ToTable("ComplementoFiscalPisCofins")
                .HasKey(p => p.Oid);

            builder.Property(p => p.Oid).HasColumnName("Oid");
            // The references are stored in columns RDocumento and RInsumo; only these columns are
            // mapped, and no relationship or foreign key is declared in this configuration.
            builder.Property(p => p.OidDocumento)
                .HasColumnName("RDocumento");

            builder.Property(p => p.OidInsumo)
                .HasColumnName("RInsumo");
        }
    }
}
