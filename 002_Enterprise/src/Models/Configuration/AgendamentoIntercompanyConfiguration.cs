/*
 * Maps AgendamentoIntercompany to table AgendamentoIntercompany, keyed by a UNIQUEIDENTIFIER Uid,
 * storing request, payload, title detail and response text as varchar alongside creation and
 * processing times. Status is persisted as a byte through a value conversion.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Enterprise.Models.Configuration
{

    public class AgendamentoIntercompanyConfiguration : IEntityTypeConfiguration<AgendamentoIntercompany>
    {
        public void Configure(EntityTypeBuilder<AgendamentoIntercompany> builder)
        {
            builder.ToTable("AgendamentoIntercompany").HasKey(d => d.Uid);
            builder.Property(a => a.Uid).HasColumnName("Uid").HasColumnType("UNIQUEIDENTIFIER");
            // IsRequired marks these columns as non-nullable in the model.
            builder.Property(a => a.UsuarioOid).HasColumnName("OidUsuario").IsRequired();
            builder.Property(a => a.CriadoEm).HasColumnName("CriadoEm").IsRequired();
            builder.Property(a => a.ProcessadoEm).HasColumnName("ProcessadoEm");
            builder.Property(a => a.Requisicao).HasColumnName("Requisicao").HasColumnType("varchar");
            builder.Property(a => a.PayloadRequisicao).HasColumnName("PayloadRequisicao").HasColumnType("varchar").IsRequired();
            builder.Property(a => a.JsonDetalheTitulo).HasColumnName("JsonDetalheTitulo").HasColumnType("varchar");
            builder.Property(a => a.RetornoRequisicao).HasColumnName("RetornoRequisicao").HasColumnType("varchar");
            // Casting the enum to byte and back stores its underlying number, so stored rows keep
            // their meaning only while member numbers stay unchanged.
            builder.Property(a => a.Status).HasColumnName("Status").IsRequired().HasConversion(
                to => (byte)to,
                from => (AgendamentoIntercompanyStatus)from);
        }
    }
}
