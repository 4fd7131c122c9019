/*
 * Maps RelacionaAreaDeVendasProduto to the AreaPreCad table, keyed by Id. Each row ties a sales
 * area to a product code and supplier, and holds that row's two sale prices, markup, profit
 * margin, maximum discount, sales commission, last adjustment date, status and two units. Property
 * names differ from the short column names, so queries must use the properties.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Enterprise.Models.Configuration;

public class RelacionaAreaDeVendaProdutoConfiguration : IEntityTypeConfiguration<RelacionaAreaDeVendasProduto>
{
    public void Configure(EntityTypeBuilder<RelacionaAreaDeVendasProduto> builder)
    {
        // Only Id is the key; this configuration sets no uniqueness on areavend and CodPro, so
        // only Id tells rows apart.
        builder.ToTable("AreaPreCad").HasKey(a => a.Id);

        builder.Property(a => a.Id).HasColumnName("id");
        builder.Property(a => a.OidAreaDeVenda).HasColumnName("areavend");
        // Text columns get varchar explicitly, while numeric and date columns keep the provider's
        // default store types.
        builder.Property(a => a.CodigoProduto).HasColumnName("CodPro").HasColumnType("varchar");
        builder.Property(a => a.CodigoInterno).HasColumnName("codinterno").HasColumnType("varchar");
        builder.Property(a => a.Descricao).HasColumnName("descr").HasColumnType("varchar");
        builder.Property(a => a.ClasseDoProduto).HasColumnName("clasprod").HasColumnType("varchar");
        builder.Property(a => a.OidFornecedor).HasColumnName("codfor");
        // The two sale prices set no precision, unlike the quantity mapping that uses
        // HasPrecision.
        builder.Property(a => a.PrecoVenda1).HasColumnName("PrecoVen");
        builder.Property(a => a.PrecoVenda2).HasColumnName("PrecoVen2");
        builder.Property(a => a.Markup).HasColumnName("Markup");
        builder.Property(a => a.MargemDeLucro).HasColumnName("MargemLucro");
        builder.Property(a => a.PercentualDescontoMaximo).HasColumnName("DescMaximo_AV");
        builder.Property(a => a.PercentualComissaoDeVenda).HasColumnName("Comisvenda_AV");
        builder.Property(a => a.DataUtimoReajuste).HasColumnName("DTUltRea");
        builder.Property(a => a.Status).HasColumnName("Status").HasColumnType("varchar");
        builder.Property(a => a.Unidade1).HasColumnName("Unid1").HasColumnType("varchar");
        builder.Property(a => a.Unidade2).HasColumnName("Unid2").HasColumnType("varchar").HasColumnType("varchar");
    }
}
