/*
 * Maps national CBS and IBS tax rates to ALIQUOTA_CBSIBS_NACIONAL, each row holding the CBS
 * percentage and the state and municipal IBS percentages for a validity window.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Enterprise.Models.Configuration
{
    public class CBSIBS_NacionalConfiguratios : IEntityTypeConfiguration<CBSIBS_Nacional>
    {
        public void Configure(EntityTypeBuilder<CBSIBS_Nacional> builder)
        {
            builder.ToTable("ALIQUOTA_CBSIBS_NACIONAL").HasKey(d => d.Id);

            builder.Property(d => d.Id).HasColumnName("ID");
            // decimal(7,4) keeps four decimal places and three integer digits, so rates up to
            // 999.9999 fit; for example, 8.8 is stored as 8.8000.
            builder.Property(d => d.PercentualCBS).HasColumnName("pCBS").HasColumnType("decimal(7,4)");
            builder.Property(d => d.PercentualIBSEstadual).HasColumnName("pIBSUF").HasColumnType("decimal(7,4)");
            builder.Property(d => d.PercentualIBSMunicipal).HasColumnName("pIBSMunicipio").HasColumnType("decimal(7,4)");
            builder.Property(d => d.DataInicioVigencia).HasColumnName("DtInicioVigencia").HasColumnType("datetime");
            builder.Property(d => d.DataFimVigencia).HasColumnName("DtFimVigencia").HasColumnType("datetime");
            // GETDATE() is a SQL Server default that fills AtualizadoEm when an insert leaves the
            // column to the database.
            builder.Property(d => d.AtualizadoEm).HasColumnName("AtualizadoEm").HasColumnType("datetime").HasDefaultValueSql("GETDATE()");
            builder.Property(d => d.AtualizadoPor).HasColumnName("AtualizadoPor").HasColumnType("int");
        }
    }
}
