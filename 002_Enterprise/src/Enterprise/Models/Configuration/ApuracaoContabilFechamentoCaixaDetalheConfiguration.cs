/*
 * Maps the detail rows of a cash-closing accounting tally onto ApuracaoContabilFcxaDetalhe, giving
 * each property its legacy column name.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Enterprise.Models.Configuration
{
    public class ApuracaoContabilFechamentoCaixaDetalheConfiguration : IEntityTypeConfiguration<ApuracaoContabilFechamentoCaixaDetalhe>
    {
        public void Configure(EntityTypeBuilder<ApuracaoContabilFechamentoCaixaDetalhe> builder)
        {
            builder.ToTable("ApuracaoContabilFcxaDetalhe");

            // No single id column exists, so a row is identified by document plus parent tally
            // Oid; the same document may appear under several tallies but only once per tally.
            builder.HasKey(d => new { d.Documento, d.ApuracaoContabilFechamentoCaixaOid });

            builder.Property(a => a.Documento).HasColumnName("DOCUMEN");
            builder.Property(a => a.ApuracaoContabilFechamentoCaixaOid).HasColumnName("RAPURACAOCONTABILFCXA");
            builder.Property(a => a.TotalAbater).HasColumnName("TOTALABATER");
            builder.Property(a => a.TotalApuracao).HasColumnName("TOTALAPUR");
            builder.Property(a => a.ValorContaReceberPrevisto).HasColumnName("VALORCRPREVISTO");
        }
    }
}
