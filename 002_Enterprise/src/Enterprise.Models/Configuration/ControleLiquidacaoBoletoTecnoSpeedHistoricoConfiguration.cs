/*
 * Maps history rows of a boleto liquidation control to
 * dbo.ControleLiquidacaoBoletoTecnoSpeedHistorico. Each row records a Status with its DataStatus
 * and is linked to its parent row through IdControleLiquidacaoBoletoTecnoSpeed.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Enterprise.Models.Configuration
{
    public class ControleLiquidacaoBoletoTecnoSpeedHistoricoConfiguration : IEntityTypeConfiguration<ControleLiquidacaoBoletoTecnoSpeedHistorico>
    {
        public void Configure(EntityTypeBuilder<ControleLiquidacaoBoletoTecnoSpeedHistorico> builder)
        {
            builder.ToTable("ControleLiquidacaoBoletoTecnoSpeedHistorico", "dbo")
                .HasKey(e => e.Id);

            builder.Property(e => e.Id)
                .ValueGeneratedOnAdd();

            builder.Property(e => e.IdControleLiquidacaoBoletoTecnoSpeed)
                .IsRequired();

            builder.Property(e => e.Status)
                .IsRequired()
                .HasMaxLength(20);

            builder.Property(e => e.DataStatus)
                .IsRequired();

            builder.Property(e => e.Observacao);         

            // The parent exposes these rows through the
            // ControleLiquidacaoBoletoTecnoSpeedHistoricos collection. ClientSetNull gives the
            // database constraint no delete action, so the database won't delete a parent while
            // history rows still reference it.
            builder.HasOne(d => d.ControleLiquidacaoBoletoTecnoSpeed)
                .WithMany(p => p.ControleLiquidacaoBoletoTecnoSpeedHistoricos)
                .HasForeignKey(d => d.IdControleLiquidacaoBoletoTecnoSpeed)
                .OnDelete(DeleteBehavior.ClientSetNull)
                .HasConstraintName("FK_ControleLiquidacaoBoletoTecnoSpeedHistorico_ControleLiquidacaoBoletoTecnoSpeed");
        }
    }
}
