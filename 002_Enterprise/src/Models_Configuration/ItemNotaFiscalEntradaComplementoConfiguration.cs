/*
 * Maps the entry invoice item complement entity onto the ItNFEntComplemento table for Entity
 * Framework Core. It sets a two-part key, gives each property its column name, and sets column
 * types, decimal precision and default values. The model builder calls Configure when the context
 * model is built, so these settings shape both queries and inserts.
 */
using Enterprise.Models;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Enterprise.ModelsConfiguration;

public class ItemNotaFiscalEntradaComplementoConfiguration : IEntityTypeConfiguration<ItemNotaFiscalEntradaComplemento>
{
    public void Configure(EntityTypeBuilder<ItemNotaFiscalEntradaComplemento> builder)
    {
        builder.ToTable("ItNFEntComplemento");
        // The row key is the pair of order number and item, so two rows may share an order number
        // but not the same pair as well.
        builder.HasKey(i => new { i.NumeroOrdem, i.Item });

        builder.Property(i => i.NumeroOrdem).HasColumnName("numord");

        builder.Property(i => i.Item)
            .HasColumnName("item")
            .HasColumnType("varchar");

        builder.Property(i => i.PisBaseCalculo).HasColumnName("BASECAL_PIS");
        builder.Property(i => i.Pis).HasColumnName("PIS");
        builder.Property(i => i.PisValor).HasColumnName("VALOR_PIS");

        builder.Property(i => i.PisCst)
            .HasColumnName("CST_PIS")
            .HasColumnType("varchar");

        builder.Property(i => i.CofinsBaseCalculo).HasColumnName("BASECAL_COFINS");
        builder.Property(i => i.Cofins).HasColumnName("COFINS");
        builder.Property(i => i.CofinsValor).HasColumnName("VALOR_COFINS");

        builder.Property(i => i.CofinsCst)
            .HasColumnName("CST_COFINS")
            .HasColumnType("varchar");

        builder.Property(i => i.RegimeEspecialEstornoICMS)
            .HasColumnName("RE_ESTORNOICMS")
            .HasPrecision(15, 2);

        // With a default of 0m, EF leaves out an unset (zero) value on insert and the database
        // default fills it, which gives the same zero. Precision 15,2 leaves 13 digits before the
        // point.
        builder.Property(i => i.ValorICMS)
            .HasColumnName("ValorICMS")
            .HasDefaultValue(0m)
            .HasPrecision(15, 2);

        // Precision 17,5 keeps five decimals, so a cost such as 12.34567 is stored in full, with
        // 12 digits before the point.
        builder.Property(i => i.ValorCustoMedioAtualizado)
            .HasColumnName("custoatu")
            .HasPrecision(17, 5);
        builder.Property(i => i.ValorICMSCustoMedioAtualizado).HasColumnName("icmatu");

        builder.Property(i => i.ValorFrete)
            .HasColumnName("ValorFrete")
            .HasDefaultValue(0m)
            .HasPrecision(15, 2);

        builder.Property(i => i.ValorSeguro)
            .HasColumnName("ValorSeguro")
            .HasDefaultValue(0m)
            .HasPrecision(15, 2);

        builder.Property(i => i.ValorDespesasInclusas)
            .HasColumnName("ValorDespIncl")
            .HasDefaultValue(0m)
            .HasPrecision(15, 2);

        builder.Property(i => i.ValorDesconto)
            .HasColumnName("ValorDesconto")
            .HasDefaultValue(0m)
            .HasPrecision(15, 2);

        // This uses an explicit column type with three decimals rather than HasPrecision, for
        // quantities such as 1.250.
        builder.Property(i => i.QuantidadePatrimonio)
            .HasColumnName("Patrimonio")
            .HasDefaultValue(0m)
            .HasColumnType("decimal(13, 3)");

        builder.Property(n => n.ValorISS)
            .HasColumnName("valoriss")
            .HasPrecision(15, 2);
        builder.Property(n => n.AliquotaISS)
            .HasColumnName("aliqiss")
            .HasPrecision(15, 2);
    }
}
