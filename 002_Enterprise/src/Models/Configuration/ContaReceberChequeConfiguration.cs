/*
 * Maps the receivable-cheque entity onto the ContaAReceberCheque table, giving each property its
 * column name and tying every cheque to one receivable through a foreign key. Reference columns
 * carry an R prefix, while the matching C# properties start with Oid.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Enterprise.Models.Configuration
{
    public class ContaReceberChequeConfiguration : IEntityTypeConfiguration<ContaReceberCheque>
    {
        public void Configure(EntityTypeBuilder<ContaReceberCheque> builder)
        {
            builder.ToTable("ContaAReceberCheque")
                .HasKey(p => p.Oid);

            builder.Property(p => p.Oid)
                .HasColumnName("Oid");

            builder.Property(p => p.OidContaReceber)
                .HasColumnName("RContaAReceber");

            // The property and column names differ in wording here: OidAtoFinanceiroContaPagar is
            // stored in RAtoLigacaoContaPagar.
            builder.Property(p => p.OidAtoFinanceiroContaPagar)
                .HasColumnName("RAtoLigacaoContaPagar");

            builder.Property(p => p.OidFontePagadora)
                .HasColumnName("RFontePagadoraCP");

            builder.Property(p => p.NomeEmitente)
                .HasColumnName("NomeEmitente");

            builder.Property(p => p.CpfCnpjEmitente)
                .HasColumnName("CpfCnpjEmitente");

            builder.Property(p => p.NumeroCheque)
                .HasColumnName("NumeroCheque");

            builder.Property(p => p.NumeroBanco)
                .HasColumnName("NumeroBanco");

            builder.Property(p => p.NumeroAgencia)
                .HasColumnName("NumeroAgencia");

            builder.Property(p => p.NumeroConta)
                .HasColumnName("NumeroConta");

            // Only the column name is configured for OidItemPrevisaoPagamento; this configuration
            // declares no relationship for it.
            builder.Property(p => p.OidItemPrevisaoPagamento)
                .HasColumnName("RItemPrevCli");

            // Many cheques can point to one receivable, but WithMany() is empty, so the receivable
            // side has no collection navigation. The foreign key reuses OidContaReceber, which is
            // mapped above to RContaAReceber.
            builder.HasOne(p => p.ContaAReceber)
                .WithMany()
                .HasForeignKey(p => p.OidContaReceber);
        }
    }
}
