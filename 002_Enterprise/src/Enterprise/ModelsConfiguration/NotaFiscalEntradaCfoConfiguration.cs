/*
 * Maps the NotaFiscalEntradaCfo entity onto the CFOENTRCAD table for Entity Framework Core, which
 * calls Configure once while building the model. The mapping renames every property to its column,
 * fixes char widths and decimal precisions, and sets a composite key. Rows are identified by order
 * number plus fiscal operation code rather than by the generated ID column, so two rows for the
 * same order must differ in that code.
 */
using Enterprise.Models;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Enterprise.ModelsConfiguration
{
    public class NotaFiscalEntradaCfoConfiguration : IEntityTypeConfiguration<NotaFiscalEntradaCfo>
    {
        public void Configure(EntityTypeBuilder<NotaFiscalEntradaCfo> builder)
        {
            // The composite key means EF tracks and updates rows by (NumeroOrdem,
            // CodigoFiscalOperacao). Adding a second entity with the same pair to one context
            // throws on tracking, even though the ID values differ.
            builder.ToTable("CFOENTRCAD")
                .HasKey(e => new { 
                    e.NumeroOrdem, 
                    e.CodigoFiscalOperacao 
                });

            // Non-Unicode fixed-length with max 13 gives a char(13) column, so a shorter number
            // such as "123" comes back space-padded to 13 characters. Callers comparing values
            // should trim first.
            builder.Property(p => p.NumeroNota)
                .HasColumnName("numnota")
                .IsRequired()
                .HasMaxLength(13)
                .IsUnicode(false)
                .IsFixedLength();

            // Same char padding rule as the note number, here to 3 characters.
            builder.Property(p => p.Serie)
                .HasColumnName("serie")
                .IsRequired()
                .HasMaxLength(3)
                .IsUnicode(false)
                .IsFixedLength();

            // No type settings here or on the next few properties, so their column types follow EF
            // conventions for the CLR type of each property.
            builder.Property(p => p.OidFornecedor)
                .HasColumnName("codfor");

            builder.Property(p => p.NumeroOrdem)
                .HasColumnName("numord");

            // This column belongs to the key, so EF treats it as required even without IsRequired.
            // It is stored as char(4), which pads shorter codes with spaces.
            builder.Property(p => p.CodigoFiscalOperacao)
                .HasColumnName("cfo")
                .HasMaxLength(4)
                .IsUnicode(false)
                .IsFixedLength();

            builder.Property(p => p.CodigoNaturezaOperacao)
                .HasColumnName("codnatop");

            // The five numbered ICMS bases, rates and values are parallel slots mapped to columns
            // suffixed 2 to 5; the first slot uses the unsuffixed name.
            builder.Property(p => p.BaseCalculoIcms1)
                .HasColumnName("baseicm")
                .HasColumnType("decimal(15, 2)");

            builder.Property(p => p.BaseCalculoIcms2)
                .HasColumnName("baseicm2")
                .HasColumnType("decimal(15, 2)");

            builder.Property(p => p.BaseCalculoIcms3)
                .HasColumnName("baseicm3")
                .HasColumnType("decimal(15, 2)");

            builder.Property(p => p.BaseCalculoIcms4)
                .HasColumnName("baseicm4")
                .HasColumnType("decimal(15, 2)");

            builder.Property(p => p.BaseCalculoIcms5)
                .HasColumnName("baseicm5")
                .HasColumnType("decimal(15, 2)");

            // Rates use decimal(6, 2), so the largest storable value is 9999.99. Bases and values
            // use decimal(15, 2), which allows 13 integer digits.
            builder.Property(p => p.AliquotaIcms1)
                .HasColumnName("alqicm")
                .HasColumnType("decimal(6, 2)");

            builder.Property(p => p.AliquotaIcms2)
                .HasColumnName("alqicm2")
                .HasColumnType("decimal(6, 2)");

            builder.Property(p => p.AliquotaIcms3)
                .HasColumnName("alqicm3")
                .HasColumnType("decimal(6, 2)");

            builder.Property(p => p.AliquotaIcms4)
                .HasColumnName("alqicm4")
                .HasColumnType("decimal(6, 2)");

            builder.Property(p => p.AliquotaIcms5)
                .HasColumnName("alqicm5")
                .HasColumnType("decimal(6, 2)");

            builder.Property(p => p.ValorIcms1)
                .HasColumnName("valicm")
                .HasColumnType("decimal(15, 2)");

            builder.Property(p => p.ValorIcms2)
                .HasColumnName("valicm2")
                .HasColumnType("decimal(15, 2)");

            builder.Property(p => p.ValorIcms3)
                .HasColumnName("valicm3")
                .HasColumnType("decimal(15, 2)");

            builder.Property(p => p.ValorIcms4)
                .HasColumnName("valicm4")
                .HasColumnType("decimal(15, 2)");

            builder.Property(p => p.ValorIcms5)
                .HasColumnName("valicm5")
                .HasColumnType("decimal(15, 2)");

            builder.Property(p => p.ValorOutrosIcms)
                .HasColumnName("outricm")
                .HasColumnType("decimal(15, 2)");

            builder.Property(p => p.ValorIsentoIcms)
                .HasColumnName("valsemicm")
                .HasColumnType("decimal(15, 2)");

            builder.Property(p => p.BaseCalculoIpi)
                .HasColumnName("baseipi")
                .HasColumnType("decimal(15, 2)");

            builder.Property(p => p.AliquotaIpi)
                .HasColumnName("aliqipi")
                .HasColumnType("decimal(6, 2)");

            builder.Property(p => p.ValorIpi)
                .HasColumnName("valipi")
                .HasColumnType("decimal(15, 2)");

            builder.Property(p => p.ValorOutrosIpi)
                .HasColumnName("outripi")
                .HasColumnType("decimal(15, 2)");

            builder.Property(p => p.ValorIsentoIpi)
                .HasColumnName("valsemipi")
                .HasColumnType("decimal(15, 2)");

            builder.Property(p => p.ValorSubstituicaoTributaria)
                .HasColumnName("valsubstri")
                .HasColumnType("decimal(15, 2)");

            builder.Property(p => p.ValorTributacaoDiferida)
                .HasColumnName("valtribdif")
                .HasColumnType("decimal(15, 2)");

            builder.Property(p => p.BaseCalculoSubstituicaoTributaria)
                .HasColumnName("basestrib")
                .HasColumnType("decimal(15, 2)");

            // numeric(15, 2) has the same precision and scale as the decimal(15, 2) columns above.
            builder.Property(p => p.ValorIpiObservacao)
                .HasColumnName("OBSVALORIPI")
                .HasColumnType("numeric(15, 2)");

            builder.Property(p => p.BaseCalculoSubstituicaoTributariaObservacao)
                .HasColumnName("OBSBASESUBSTRI")
                .HasColumnType("numeric(15, 2)");

            builder.Property(p => p.ValorSubstituicaoTributariaObservacao)
                .HasColumnName("OBSVALSUBSTRI")
                .HasColumnType("numeric(15, 2)");

            builder.Property(p => p.BaseExcedente)
                .HasColumnName("BaseExcedente")
                .HasColumnType("numeric(15, 2)");

            // ID is not the key, but ValueGeneratedOnAdd makes EF leave it out of the INSERT when
            // it still holds its default and read back the value the database generates.
            builder.Property(p => p.Id)
                .HasColumnName("ID")
                .ValueGeneratedOnAdd();

            builder.Property(p => p.ValorIcmsDiferido)
                .HasColumnName("vICMSDif")
                .HasColumnType("numeric(15, 2)");

            // With HasDefaultValue(0m), EF omits the column on insert when the property is 0, so
            // the database default supplies the value. Because both defaults are zero, an unset
            // property and an explicit 0 store the same result.
            builder.Property(p => p.DiferencaBase)
                .HasColumnName("DIFERENCABASE")
                .HasDefaultValue(0m)
                .HasColumnType("numeric(15, 2)");
        }
    }
}
