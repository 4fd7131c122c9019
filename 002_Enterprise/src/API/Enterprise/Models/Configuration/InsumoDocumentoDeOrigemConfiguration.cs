/*
 * Maps the InsumoDocumentoDeOrigem entity onto the InsumoDocDeOrigem table for EF Core, which
 * calls Configure while building the model once this configuration is applied. Each property line
 * only renames a column or fixes its store type. Any property not listed, such as Oid itself,
 * keeps EF's default of a column named after the property.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Enterprise.Models.Configuration;

public class InsumoDocumentoDeOrigemConfiguration : IEntityTypeConfiguration<InsumoDocumentoDeOrigem>
{
    public void Configure(EntityTypeBuilder<InsumoDocumentoDeOrigem> builder)
    {
        // Oid is the only primary key, so EF tracks and updates rows by it, and two loaded
        // instances with the same Oid cannot be tracked together.
        builder.ToTable("InsumoDocDeOrigem")
            .HasKey(c => c.Oid);

        builder.Property(c => c.DocumentoDeOrigemComplementoFiscal).HasColumnName("RDOCDEORIGEMCOMPFISCAL");
        // Properties ending in Oid are stored in columns prefixed with R. If such a property is
        // renamed, it must keep its HasColumnName, or EF will look for a column named after the
        // new property name.
        builder.Property(c => c.InsumoOid).HasColumnName("RINSUMO");
        builder.Property(c => c.UnidadeOid).HasColumnName("RUnidade");
        builder.Property(c => c.NaturezaOperacaoOid).HasColumnName("RNATUREZAOPERACAO");
        builder.Property(c => c.NumeroItem).HasColumnName("NUMEROITEM");
        builder.Property(c => c.Quantidade).HasColumnName("Quantidade");
        builder.Property(c => c.ValorTotal).HasColumnName("ValorTotal");
        builder.Property(c => c.ValorDesconto).HasColumnName("ValorDesconto");
        // HasColumnType forces varchar instead of the store type EF would infer from the CLR type,
        // and each CST code column below does the same.
        builder.Property(c => c.CFOP).HasColumnName("CFOP").HasColumnType("varchar");
        builder.Property(c => c.ValorBaseST).HasColumnName("ValorBaseST");
        builder.Property(c => c.AliquotaST).HasColumnName("AliquotaST");
        builder.Property(c => c.CstIcms).HasColumnName("CST_ICMS").HasColumnType("varchar");
        builder.Property(c => c.ValorBaseIcms).HasColumnName("ValorBaseIcms");
        builder.Property(c => c.AliquotaIcms).HasColumnName("AliquotaIcms");
        builder.Property(c => c.ValorIcms).HasColumnName("ValorIcms");
        builder.Property(c => c.CstIpi).HasColumnName("CST_IPI").HasColumnType("varchar");
        builder.Property(c => c.ValorBaseIpi).HasColumnName("ValorBaseIpi");
        builder.Property(c => c.AliquotaIpi).HasColumnName("AliquotaIpi");
        builder.Property(c => c.ValorIpi).HasColumnName("ValorIpi");
        builder.Property(c => c.CstPis).HasColumnName("CST_Pis").HasColumnType("varchar");
        builder.Property(c => c.ValorBasePis).HasColumnName("ValorBasePis");
        builder.Property(c => c.AliquotaPis).HasColumnName("AliquotaPis");
        builder.Property(c => c.ValorPis).HasColumnName("ValorPis");
        builder.Property(c => c.CstCofins).HasColumnName("CST_Cofins").HasColumnType("varchar");
        builder.Property(c => c.ValorBaseCofins).HasColumnName("ValorBaseCofins");
        builder.Property(c => c.AliquotaCofins).HasColumnName("AliquotaCofins");
        builder.Property(c => c.ValorCofins).HasColumnName("ValorCofins");
    }
}
