/*
 * Maps ControleCreditoIcmsAtivoPermanenteItem onto CIAPITEM, keyed by CiapItemOid and linked to
 * its parent through rCIAP. Each row holds MesParcela and NumParcela data plus three decimal
 * amounts, each with an exact numeric column type so no precision is lost.
 */
using Enterprise.Models;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Enterprise.ModelsConfiguration
{
    public class ControleCreditoIcmsAtivoPermanenteItemConfiguration : IEntityTypeConfiguration<ControleCreditoIcmsAtivoPermanenteItem>
    {
        public void Configure(EntityTypeBuilder<ControleCreditoIcmsAtivoPermanenteItem> builder)
        {
            builder.ToTable("CIAPITEM");

            builder.HasKey(p => p.CiapItemOid);

            builder.Property(p => p.CiapItemOid).HasColumnName("OIDCIAPITEM");
            builder.Property(p => p.CiapOid).HasColumnName("rCIAP");
            // The column is required (NOT NULL) with a database default of the empty string; if
            // the property is null on insert, EF omits the column and the database supplies that
            // empty string.
            builder.Property(p => p.CodigoPatrimonio).HasColumnName("CodPatrimonio").IsRequired().HasMaxLength(15).IsUnicode(false).HasDefaultValue(string.Empty);
            builder.Property(p => p.MesAnoParcela).HasColumnName("MesParcela").HasColumnType("datetime");
            builder.Property(p => p.NumeroParcela).HasColumnName("NumParcela");
            // numeric(10, 2) leaves 8 digits before the point, so the largest value is
            // 99999999.99; numeric(12, 10) for the coefficient leaves only 2, so the maximum is
            // 99.9999999999.
            builder.Property(p => p.ValorIcmsApropriar).HasColumnName("IcmsApropriar").HasColumnType("numeric(10, 2)");
            builder.Property(p => p.CoeficienteAproveitamentoIcms).HasColumnName("Coeficiente").HasColumnType("numeric(12, 10)");
            builder.Property(p => p.ValorIcmsApropriado).HasColumnName("IcmsApropriado").HasColumnType("numeric(12, 2)");
            // Follows the same required, empty-default pattern as CodPatrimonio, but as char(2),
            // so stored values are padded to two characters.
            builder.Property(p => p.MotivoBaixa).HasColumnName("MotivoBaixa").IsRequired().HasMaxLength(2).IsFixedLength().IsUnicode(false).HasDefaultValue(string.Empty);
            builder.Property(p => p.PeriodoEnviado).HasColumnName("PERIODOENVIADO").HasMaxLength(7).IsFixedLength().IsUnicode(false);

            builder.HasOne(p => p.ControleCreditoIcmsAtivoPermanente).WithMany().HasForeignKey(p => p.CiapOid);
        }
    }
}
