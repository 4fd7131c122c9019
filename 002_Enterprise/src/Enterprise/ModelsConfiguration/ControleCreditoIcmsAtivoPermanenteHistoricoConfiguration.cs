/*
 * Maps the ControleCreditoIcmsAtivoPermanenteHistorico entity onto the CIAP_Historico table for
 * Entity Framework Core. It gives each property its column name and sets string lengths and column
 * types. EF Core runs Configure while it builds the model, and queries and SaveChanges then read
 * and write through this mapping.
 */
using Enterprise.Models;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Enterprise.ModelsConfiguration
{
    public class ControleCreditoIcmsAtivoPermanenteHistoricoConfiguration : IEntityTypeConfiguration<ControleCreditoIcmsAtivoPermanenteHistorico>
    {
        public void Configure(EntityTypeBuilder<ControleCreditoIcmsAtivoPermanenteHistorico> builder)
        {
            builder.ToTable("CIAP_Historico");

            builder.HasKey(p => p.Id);

            builder.Property(p => p.Id).HasColumnName("ID");
            // IsUnicode(false) makes this varchar(7) rather than nvarchar, so EF sends Periodo as
            // a non-Unicode string.
            builder.Property(p => p.Periodo).HasColumnName("Periodo").HasMaxLength(7).IsUnicode(false);
            // IsFixedLength turns this into char(2), so the database pads shorter codes with
            // spaces; for example "1" is read back as "1 ".
            builder.Property(p => p.CodigoFilial).HasColumnName("Filial").HasMaxLength(2).IsUnicode(false).IsFixedLength();
            builder.Property(p => p.NumeroOrdem).HasColumnName("NumOrd");
            builder.Property(p => p.Item).HasColumnName("Item").HasMaxLength(5).IsUnicode(false).IsFixedLength();
            builder.Property(p => p.ControlePatrimonio).HasColumnName("ControlePatrimonio");
            builder.Property(p => p.CiapOid).HasColumnName("OIDCIAP");
            builder.Property(p => p.CiapItemOid).HasColumnName("OIDCIAPItem");
            builder.Property(p => p.Historico).HasColumnName("Historico").HasMaxLength(254).IsUnicode(false);
            // With no HasColumnName, the column takes the property name; datetime is set
            // explicitly because the SQL Server default for DateTime is datetime2.
            builder.Property(p => p.AtualizadoEm).HasColumnType("datetime");
            builder.Property(p => p.UsuarioOid).HasColumnName("OIDUsuario");

            // CiapOid is the foreign key to the parent row, and WithMany() with no argument gives
            // the parent no collection of history rows.
            builder.HasOne(p => p.ControleCreditoIcmsAtivoPermanente).WithMany().HasForeignKey(p => p.CiapOid);
        }
    }
}
