/*
 * Maps the DadosItemTributos entity onto the DADOSITEMTRIBUTOS table for Entity Framework Core.
 * Each mapped property gets an explicit column name, and the tax-code, classification and
 * reference-key columns are also given the varchar store type. Configure runs while EF Core builds
 * its model, before any query or save uses the entity. No relationships, lengths, precision or
 * required flags are set here, so those come from EF Core conventions or other configuration.
 */
using Microsoft.EntityFrameworkCore;
using Enterprise.Models;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Enterprise.ModelsConfiguration
{
    /// <summary>
    /// Implementing IEntityTypeConfiguration keeps this entity's mapping out of the DbContext; it
    /// has an effect only once the context applies it while building the model.
    /// </summary>
    public class DadosItemTributosConfiguration : IEntityTypeConfiguration<DadosItemTributos>
    {
        /// <summary>
        /// Each lambda names a DadosItemTributos property, so renaming a property without updating
        /// this code fails to compile. A wrong column string compiles and only fails against the
        /// database.
        /// </summary>
        public void Configure(EntityTypeBuilder<DadosItemTributos> builder)
        {
            // Without this explicit name, EF Core would derive the table name by convention from
            // the DbSet or class name.
            builder.ToTable("DADOSITEMTRIBUTOS");

            // Id is the single-column primary key, so EF Core tracks instances by it. Attaching
            // two instances with the same Id to one context raises an error.
            builder.HasKey(d => d.Id);

            builder.Property(c => c.Id).HasColumnName("ID");
            builder.Property(c => c.NumeroDeOrdem).HasColumnName("NUMORD");
            builder.Property(c => c.NumeroItem).HasColumnName("NITEM");
            // HasColumnType pins the store type for migrations and parameters, but no length is
            // given. Any size limit therefore comes from how the database treats a bare varchar.
            builder.Property(c => c.CSTImpostoSeletivo).HasColumnType("varchar").HasColumnName("CSTIS");
            builder.Property(c => c.CodigoClassificacaoTributariaImpostoSeletivo).HasColumnType("varchar").HasColumnName("cClassTribIS");
            // Numeric columns without HasColumnType get their store type from the CLR property
            // type by convention. Changing a property's type here changes the column type in the
            // next migration.
            builder.Property(c => c.ValorBaseCalculoImpostoSeletivo).HasColumnName("vBCIS");
            builder.Property(c => c.PercentualImpostoSeletivo).HasColumnName("pIS");
            builder.Property(c => c.ValorImpostoSeletivo).HasColumnName("vIS");
            builder.Property(c => c.CSTCBSIBS).HasColumnType("varchar").HasColumnName("CSTCBSIBS");
            builder.Property(c => c.CodigoClassificacaoTributariaCBSIBS).HasColumnType("varchar").HasColumnName("cClassTribCBSIBS");
            builder.Property(c => c.ValorBaseCalculoCBSIBS).HasColumnName("vBCCBSIBS");
            builder.Property(c => c.ValorIBS).HasColumnName("vIBS");
            builder.Property(c => c.PercentualIBSEstado).HasColumnName("pIBSUF");
            builder.Property(c => c.PercentualDiferimentoEstado).HasColumnName("pDifUF");
            builder.Property(c => c.ValorDiferimentoEstado).HasColumnName("vDifUF");
            builder.Property(c => c.PercentualReducaoAliquotaEstado).HasColumnName("pRedAliqUF");
            builder.Property(c => c.AliquotaEfetivaEstado).HasColumnName("pAliqEfetUF");
            builder.Property(c => c.ValorIBSEstado).HasColumnName("vIBSUF");
            builder.Property(c => c.PercentualIBSMunicipio).HasColumnName("pIBSMun");
            builder.Property(c => c.PercentualDiferimentoMunicipio).HasColumnName("pDifMun");
            builder.Property(c => c.ValorDiferimentoMunicipio).HasColumnName("vDifMun");
            builder.Property(c => c.PercentualReducaoAliquotaMunicipio).HasColumnName("pRedAliqMun");
            builder.Property(c => c.AliquotaEfetivaMunicipio).HasColumnName("pAliqEfetMun");
            builder.Property(c => c.ValorIBSMunicipio).HasColumnName("vIBSMun");
            builder.Property(c => c.PercentualCBS).HasColumnName("pCBS");
            builder.Property(c => c.PercentualDiferimentoCBS).HasColumnName("pDifCBS");
            builder.Property(c => c.ValorDiferimentoCBS).HasColumnName("vDifCBS");
            builder.Property(c => c.PercentualReducaoAliquotaCBS).HasColumnName("pRedAliqCBS");
            builder.Property(c => c.AliquotaEfetivaCBS).HasColumnName("pAliqEfetCBS");
            builder.Property(c => c.ValorCBS).HasColumnName("vCBS");
            // The regular-taxation group follows the same split: varchar for the code and
            // classification columns, and convention-typed rate and value columns.
            builder.Property(c => c.CSTRegular).HasColumnType("varchar").HasColumnName("CSTReg");
            builder.Property(c => c.CodigoClassificacaoTributariaRegular).HasColumnType("varchar").HasColumnName("cClassTribReg");
            builder.Property(c => c.AliquotaEfetivaRegularIBSEstado).HasColumnName("pAliqEfetRegIBSUF");
            builder.Property(c => c.ValorTributoRegularIBSEstado).HasColumnName("vTribRegIBSUF");
            builder.Property(c => c.AliquotaEfetivaRegularIBSMunicipio).HasColumnName("pAliqEfetRegIBSMun");
            builder.Property(c => c.ValorTributoRegularIBSMunicipio).HasColumnName("vTribRegIBSMun");
            builder.Property(c => c.AliquotaEfetivaRegularCBS).HasColumnName("pAliqEfetRegCBS");
            builder.Property(c => c.ValorTributoRegularCBS).HasColumnName("vTribRegCBS");
            // The quantity, rate and value columns from here on rely entirely on convention for
            // their types. Only the column names are fixed.
            builder.Property(c => c.QuantidadeTributadaMonofasica).HasColumnName("qBCMono");
            builder.Property(c => c.AliquotaAdRemIBS).HasColumnName("adRemIBS");
            builder.Property(c => c.AliquotaAdRemCBS).HasColumnName("adRemCBS");
            builder.Property(c => c.ValorIBSMonofasico).HasColumnName("vIBSMono");
            builder.Property(c => c.ValorCBSMonofasico).HasColumnName("vCBSMono");
            builder.Property(c => c.PercentualDiferimentoIBSMonofasico).HasColumnName("pDifIBSMono");
            builder.Property(c => c.ValorIBSMonofasicoDiferido).HasColumnName("vIBSMonoDif");
            builder.Property(c => c.PercentualDiferimentoCBSMonofasico).HasColumnName("pDifCBSMono");
            builder.Property(c => c.ValorCBSMonofasicoDiferido).HasColumnName("vCBSMonoDif");
            builder.Property(c => c.ValorTotalIBSMonofasicoItem).HasColumnName("vTotIBSMonoItem");
            builder.Property(c => c.ValorTotalCBSMonofasicoItem).HasColumnName("vTotCBSMonoItem");
            builder.Property(c => c.ValorItem).HasColumnName("vItem");
            // The reference key is stored as varchar like the other code columns, so any leading
            // zeros in the value are kept as text.
            builder.Property(c => c.ChaveAcessoNFeReferenciado).HasColumnType("varchar").HasColumnName("ChaveAcessoRef");
            // This is the only numeric column with an explicit store type. Decimal is pinned
            // without precision or scale, so the database's default for decimal applies rather
            // than EF Core's convention.
            builder.Property(c => c.NumeroItemReferenciado).HasColumnType("decimal").HasColumnName("nItemRef");
            builder.Property(c => c.AliquotaGovernamentalEstado).HasColumnName("pAliqIBSUFgov");
            builder.Property(c => c.ValorTributoGovernamentalEstado).HasColumnName("vTribIBSUFgov");
            builder.Property(c => c.AliquotaGovernamentalMunicipio).HasColumnName("pAliqIBSMungov");
            builder.Property(c => c.ValorTributoGovernamentalMunicipio).HasColumnName("vTribIBSMungov");
            builder.Property(c => c.AliquotaGovernamentalCBS).HasColumnName("pAliqCBSgov");
            builder.Property(c => c.ValorTributoGovernamentalCBS).HasColumnName("vTribCBSgov");           
            // The columns for retained amounts mirror the earlier monophasic group, with their own
            // quantity, rate and value names.
            builder.Property(c => c.QuantidadeTributadaMonofasicaRetida).HasColumnName("qBCMonoRetIBSCBS");
            builder.Property(c => c.AliquotaAdRemIBSRetida).HasColumnName("adRemIBSRet");
            builder.Property(c => c.AliquotaAdRemCBSRetida).HasColumnName("adRemCBSRet");
            builder.Property(c => c.ValorIBSMonofasicoRetido).HasColumnName("vIBSMonoRet");
            builder.Property(c => c.ValorCBSMonofasicoRetido).HasColumnName("vCBSMonoRet");
            // The final four columns close the mapping. Any DadosItemTributos property not listed
            // in this method is still mapped by convention unless it is ignored elsewhere.
            builder.Property(c => c.ValorIBSAjuste).HasColumnName("vIBSAjuste");
            builder.Property(c => c.ValorCBSAjuste).HasColumnName("vCBSAjuste");
            builder.Property(c => c.ValorIBSEstornoCredito).HasColumnName("vIBSEstCred");
            builder.Property(c => c.ValorCBSEstornoCredito).HasColumnName("vCBSEstCred");                 
        }
    }
}
