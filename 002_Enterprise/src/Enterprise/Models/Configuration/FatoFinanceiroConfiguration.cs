/*
 * Maps the FatoFinanceiro entity onto the FatoFinanceiro table. The mapping renames r-prefixed
 * reference columns, dates, the text and the amount one to one, and it stores three enum
 * properties as nullable ints. This method sets no key.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Enterprise.Models.Configuration
{
    public class FatoFinanceiroConfiguration : IEntityTypeConfiguration<FatoFinanceiro>
    {
        public void Configure(EntityTypeBuilder<FatoFinanceiro> builder)
        {
            builder.ToTable("FatoFinanceiro");

            // --- relacionamentos Oid ---
            builder.Property(d => d.MoedaOid).HasColumnName("rMoeda");
            builder.Property(d => d.TipoOid).HasColumnName("rTipo");
            builder.Property(d => d.FontePagadoraOid).HasColumnName("rFontePagadora");
            builder.Property(d => d.AtoFinanceiroOid).HasColumnName("rAtoFinanceiro");
            builder.Property(d => d.HistoricoOid).HasColumnName("rHistorico");
            builder.Property(d => d.TpoOid).HasColumnName("rTpo");
            builder.Property(d => d.FatoFinanceiroOid).HasColumnName("rFatoFinanceiro");

            // --- datas e valores ---
            builder.Property(d => d.Disponibilidade).HasColumnName("Disponibilidade");
            builder.Property(d => d.Data).HasColumnName("Data");
            builder.Property(d => d.DataConciliado).HasColumnName("DataConciliado");
            builder.Property(d => d.Historico).HasColumnName("Historico").HasColumnType("varchar");
            builder.Property(d => d.Valor).HasColumnName("Valor");

            // --- enums com conversões ---
            builder.Property(d => d.StatusEmissao)
                   .HasColumnName("Emissao")
                   .HasConversion(
                       to => (int?)to,
                       from => (StatusDeEmissaoDocOrigem?)from);

            // Each of the three enum converters casts to int? on write and back to the enum on
            // read, so null stays null. A number with no matching enum member loads as that raw
            // enum value without error; for example, a stored 7 in Situacao reads as
            // (SituacaoFatoFinanceiro)7.
            builder.Property(d => d.Sinal)
                   .HasColumnName("Sinal")
                   .HasConversion(
                       to => (int?)to,
                       from => (Sinal?)from);

            builder.Property(d => d.Situacao)
                   .HasColumnName("Situacao")
                   .HasConversion(
                       to => (int?)to,
                       from => (SituacaoFatoFinanceiro?)from);

            // --- outras chaves ---
            builder.Property(d => d.FilialAlternativaOid).HasColumnName("rFilialAlternativa");
            // Like Emissao for StatusEmissao, the column name TwIdFonteReceita differs from its
            // property name, so raw SQL against this table must use the column names.
            builder.Property(d => d.IdFonteReceita).HasColumnName("TwIdFonteReceita");
        }
    }
}
