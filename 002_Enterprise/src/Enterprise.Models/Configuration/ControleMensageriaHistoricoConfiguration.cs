/*
 * Maps the per-status history of a message dispatch control to msg.ControleMensageriaHistorico.
 * Each row carries IDControleMensageria, the Status reached, the request's return text and the
 * user, and the database fills CriadoEm.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Enterprise.Models.Configuration
{
    public class ControleMensageriaHistoricoConfiguration : IEntityTypeConfiguration<ControleMensageriaHistorico>
    {
        public void Configure(EntityTypeBuilder<ControleMensageriaHistorico> builder)
        {
            builder.ToTable("ControleMensageriaHistorico", "msg");

            builder.HasKey(a => a.Id);
            builder.Property(a => a.Id).HasColumnName("ID").UseIdentityColumn(1, 1);
            // This is a plain required column. No relationship and no Status check constraint are
            // configured in this class.
            builder.Property(a => a.IdControleMensageria).HasColumnName("IDControleMensageria").IsRequired();
            builder.Property(a => a.CriadoEm).HasColumnName("CriadoEm").HasDefaultValueSql("GETDATE()").IsRequired();
            builder.Property(a => a.Status).HasColumnName("Status").HasColumnType("varchar(100)").HasMaxLength(100).IsRequired();            
            builder.Property(a => a.RetornoRequisicao).HasColumnName("RetornoRequisicao").HasColumnType("nvarchar(max)").IsRequired();
            // Unlike in the parent table, Observacao is required here, so every history row needs
            // a non-null value of at most 500 characters.
            builder.Property(a => a.Observacao).HasColumnName("Observacao").HasColumnType("nvarchar(500)").HasMaxLength(500).IsRequired();
            builder.Property(a => a.OidUsuario).HasColumnName("OidUsuario").IsRequired();
            builder.Property(a => a.IdMensagemWhatsapp).HasColumnName("IdMensagemWhatsapp").HasColumnType("varchar(100)").HasMaxLength(100);
        }
    }
}
