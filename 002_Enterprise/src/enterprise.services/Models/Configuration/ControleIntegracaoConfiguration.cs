/*
 * Maps the integration control entity to table ControleIntegracao. Each property is bound to its
 * upper-case column, and rows are identified by a four-part composite key.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Enterprise.Models.Configuration
{
    public class ControleIntegracaoConfiguration : IEntityTypeConfiguration<ControleIntegracao>
    {
        public void Configure(EntityTypeBuilder<ControleIntegracao> builder)
        {
            // A row is unique only by all four values together. The same ChavePrimaria may appear
            // for another integration, related key or operation, and EF needs all four values to
            // find or update a row.
            builder.ToTable("ControleIntegracao")
                .HasKey(a => new { a.OidIntegracao, a.ChavePrimaria, a.ChavePrimariaRelacionada, a.OidOperacao });

            builder.Property(a => a.ChavePrimaria).HasColumnName("CHAVEPRIMARIA");
            builder.Property(a => a.ChavePrimariaRelacionada).HasColumnName("CHAVEPRIMARIARELACIONADA");
            builder.Property(a => a.OidOperacao).HasColumnName("OIDOPERACAO");
            builder.Property(a => a.OidIntegracao).HasColumnName("OIDINTEGRACAO");
            builder.Property(a => a.DataOperacao).HasColumnName("DATAOPERACAO");
            builder.Property(a => a.OidStatus).HasColumnName("OIDSTATUS");
            builder.Property(a => a.DataStatus).HasColumnName("DATASTATUS");
            builder.Property(a => a.IdTipoErro).HasColumnName("IDTIPOERRO");
            builder.Property(a => a.Observacao).HasColumnName("Observacao").HasColumnType("varchar");
        }
    }
}
