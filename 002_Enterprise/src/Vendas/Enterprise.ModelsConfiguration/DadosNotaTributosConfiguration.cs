/*
 * Maps the DadosNotaTributos entity to the DADOSNOTATRIBUTOS table for EF Core, keyed by
 * NumeroDeOrdem, and mostly just renames properties to their column names. Only a few properties
 * get an explicit store type, precision or length. The rest take the column types EF Core's
 * conventions choose for their CLR types.
 */
using Enterprise.Models;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Enterprise.ModelsConfiguration
{
    public class DadosNotaTributosConfiguration : IEntityTypeConfiguration<DadosNotaTributos>
    {
        public void Configure(EntityTypeBuilder<DadosNotaTributos> builder)
        {
            // The key column is named NUMORD, the same name the DadosNotaNfe mapping uses for its
            // key. No relationship between the two entities is configured here.
            builder.ToTable("DADOSNOTATRIBUTOS")
                .HasKey(d => d.NumeroDeOrdem);

            builder.Property(c => c.NumeroDeOrdem).HasColumnName("NUMORD");
            // The properties from here to vCBSMono set only a column name, so their store types,
            // precision and nullability come from EF Core conventions and the CLR property types.
            builder.Property(c => c.CodigoMunicipioFatoGeradorIBS).HasColumnName("cMunFGIBS");
            builder.Property(c => c.TipoEnteGovernamental).HasColumnName("tpEnteGov");
            builder.Property(c => c.TipoOperacaoGovernamental).HasColumnName("tpOperGov");
            builder.Property(c => c.PercentualRedutor).HasColumnName("pRedutor");
            builder.Property(c => c.TotalImpostoSeletivo).HasColumnName("vIS");
            builder.Property(c => c.TotalBaseCalculoIBSCBS).HasColumnName("vBCIBSCBS");
            builder.Property(c => c.TotalDiferimentoEstado).HasColumnName("vDifUF");
            builder.Property(c => c.TotalIBSEstado).HasColumnName("vIBSUF");
            builder.Property(c => c.TotalDiferimentoMunicipio).HasColumnName("vDifMun");
            builder.Property(c => c.TotalIBSMunicipio).HasColumnName("vIBSMun");
            builder.Property(c => c.TotalIBS).HasColumnName("vIBS");
            builder.Property(c => c.TotalDiferimentoCBS).HasColumnName("vDifCBS");
            builder.Property(c => c.TotalCBS).HasColumnName("vCBS");
            builder.Property(c => c.TotalIBSMonofasico).HasColumnName("vIBSMono");
            builder.Property(c => c.TotalCBSMonofasica).HasColumnName("vCBSMono");
            // HasPrecision states precision 15 and scale 2 without naming a store type, so the
            // provider picks a type that supports them.
            builder.Property(c => c.TotalNotaFiscal).HasColumnName("vNFTot")
                                                    .HasPrecision(15, 2);
            // The two withheld monophase totals set the literal store type decimal(15, 2) rather
            // than a provider-chosen precision.
            builder.Property(c => c.TotalIBSMonofasicoRetido).HasColumnName("vIBSMonoRet")
                                                    .HasColumnType("decimal(15, 2)");
            builder.Property(c => c.TotalCBSMonofasicaRetido).HasColumnName("vCBSMonoRet")
                                                    .HasColumnType("decimal(15, 2)");
            // The debit and credit note type codes are non-Unicode strings of at most 2
            // characters, so a longer code will not fit the column.
            builder.Property(c => c.TipoNotaFiscalDebito).HasColumnName("tpNFDebito")
                                                         .HasMaxLength(2)
                                                         .IsUnicode(false);
            builder.Property(c => c.TipoNotaFiscalCredito).HasColumnName("tpNFCredito")
                                                         .HasMaxLength(2)
                                                         .IsUnicode(false);
            // Stored as datetime, so a time part is kept along with the date.
            builder.Property(c => c.DataPrevisaoEntrega).HasColumnName("dPrevEntrega")
                                                         .HasColumnType("datetime");
            // The competence period is held as text in a varchar column, not as a date.
            builder.Property(c => c.CompetenciaApuracao).HasColumnName("competApur")
                                                         .HasColumnType("varchar");
            // The two credit reversal totals set only a column name, so their types follow
            // convention.
            builder.Property(c => c.TotalIBSEstornoCredito).HasColumnName("vIBSEstCred");
            builder.Property(c => c.TotalCBSEstornoCredito).HasColumnName("vCBSEstCred");
        }
    }
}
