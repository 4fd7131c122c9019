/*
 * Maps ControleCreditoIcmsAtivoPermanenteInconsistencia onto CIAP_Inconsistencia, using value
 * converters to store an enum code as an int and a nullable bool as a byte. Unlike the history
 * mapping, it links to CadastroItemAtivoFixo through ControlePatrimonio instead of an Oid key.
 */
using Enterprise.Models;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Enterprise.ModelsConfiguration
{
    public class ControleCreditoIcmsAtivoPermanenteInconsistenciaConfiguration : IEntityTypeConfiguration<ControleCreditoIcmsAtivoPermanenteInconsistencia>
    {
        public void Configure(EntityTypeBuilder<ControleCreditoIcmsAtivoPermanenteInconsistencia> builder)
        {
            builder.ToTable("CIAP_Inconsistencia");

            builder.HasKey(p => p.Id);

            builder.Property(p => p.Id).HasColumnName("ID");
            builder.Property(p => p.Periodo).HasColumnName("Periodo").HasMaxLength(7).IsUnicode(false);
            builder.Property(p => p.CodigoFilial).HasColumnName("Filial").HasMaxLength(2).IsUnicode(false).IsFixedLength();
            builder.Property(p => p.NumeroOrdem).HasColumnName("NumOrd");
            builder.Property(p => p.Item).HasColumnName("Item").HasMaxLength(5).IsUnicode(false).IsFixedLength();
            builder.Property(p => p.ControlePatrimonio).HasColumnName("ControlePatrimonio");
            builder.Property(p => p.CiapItemOid).HasColumnName("OIDCIAPItem");
            // The nullable enum is saved as its underlying int and cast back on read; a stored
            // number with no matching enum member still casts without error.
            builder.Property(p => p.CodigoInconsistencia).HasColumnName("CodigoInconsistencia")
                .HasConversion(
                    from => (int?)from,
                    to => (CodigoInconsistenciaCiap?)to
                    );
            builder.Property(p => p.Inconsistencia).HasColumnName("Inconsistencia").HasMaxLength(254).IsUnicode(false);
            // True is written as 1, false as 0, and null stays null; on read only 1 becomes true,
            // so a stored 2 reads as false. On insert a null Resolvida is left out of the
            // statement, so the column default of false (0) applies.
            builder.Property(p => p.Resolvida).HasColumnName("Resolvida").HasDefaultValue(false).HasConversion(to => to.HasValue ? (byte?)(to.Value ? 1 : 0) : null, from => from.HasValue ? (bool?)(from.Value == 1) : null);
            builder.Property(p => p.AtualizadoEm).HasColumnName("AtualizadoEm").HasColumnType("datetime");
            builder.Property(p => p.UsuarioOid).HasColumnName("OIDUsuario");

            // HasPrincipalKey points the relationship at CadastroItemAtivoFixo.ControlePatrimonio
            // rather than at its primary key, so EF treats that property as an alternate key that
            // must be unique.
            builder.HasOne(p => p.CadastroItemAtivoFixo).WithMany().HasForeignKey(p => p.ControlePatrimonio).HasPrincipalKey(p => p.ControlePatrimonio);
        }
    }
}
