/*
 * Maps the DadosItemNFe entity onto the DADOSITEMNFE table for EF Core. It sets a composite key,
 * gives each property its upper-case or mixed-case column name, and sets numeric precision and
 * scale. A few PIS and COFINS fields get a database default of zero, and the nullable deduction
 * flag is stored as an integer.
 */
using Enterprise.Models;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Enterprise.ModelsConfiguration
{
    public class DadosItemNFeConfiguration : IEntityTypeConfiguration<DadosItemNFe>
    {
        /// <summary>
        /// Each builder call only records metadata. Nothing reaches the database until EF Core
        /// builds its model from this configuration.
        /// </summary>
        public void Configure(EntityTypeBuilder<DadosItemNFe> builder)
        {
            builder.ToTable("DADOSITEMNFE");

            // Rows are identified by the pair of order number and item number. Two items may share
            // an order but not an item number within it, and lookups by key need both values.
            builder.HasKey(a => new { a.NumeroDeOrdem, a.NumeroItem });

            builder.Property(a => a.NumeroDeOrdem).HasColumnName("NUMORD");
            builder.Property(a => a.NumeroItem).HasColumnName("NITEM");
            builder.Property(a => a.CodigoProduto).HasColumnName("CPROD");
            builder.Property(a => a.CodigoNCM).HasColumnName("NCM");
            // Precision 4 with scale 0 allows whole numbers of up to four digits, so 5102 fits but
            // 12345 does not.
            builder.Property(a => a.CFOP).HasColumnName("CFOP").HasPrecision(4, 0);
            builder.Property(a => a.CST).HasColumnName("CST").HasPrecision(2, 0);
            // Precision 15 with scale 4 leaves eleven integer digits and four decimals, for
            // example 12345678901.1234.
            builder.Property(a => a.QuantidadeTributada).HasColumnName("QTRIB").HasPrecision(15, 4);
            builder.Property(a => a.CodigoANP).HasColumnName("CPRODANP").HasPrecision(9, 0);
            builder.Property(a => a.DescricaoANP).HasColumnName("DESCANP");
            builder.Property(a => a.UFConsumidor).HasColumnName("UFCONS");
            // Precision 5 with scale 2 caps these percentages at 999.99.
            builder.Property(a => a.PercentualGLP).HasColumnName("PGLP").HasPrecision(5, 2);
            builder.Property(a => a.PercentualGNN).HasColumnName("PGNN").HasPrecision(5, 2);
            builder.Property(a => a.PercentualGNI).HasColumnName("PGNI").HasPrecision(5, 2);
            builder.Property(a => a.ValorPartida).HasColumnName("VPART").HasPrecision(15, 2);
            builder.Property(a => a.QuantidadeBCMonoRet).HasColumnName("QBCMONORET").HasPrecision(15, 4);
            builder.Property(a => a.PercentualADRemIcmsRET).HasColumnName("ADREMICMSRET").HasPrecision(7, 4);
            builder.Property(a => a.ValorICMSMonoRET).HasColumnName("VICMSMONORET").HasPrecision(15, 2);
            builder.Property(a => a.ValorProduto).HasColumnName("VPROD").HasPrecision(15, 2);
            builder.Property(a => a.ValorFrete).HasColumnName("VFRETE").HasPrecision(15, 2);
            builder.Property(a => a.ValorSeguro).HasColumnName("VSEG").HasPrecision(15, 2);
            builder.Property(a => a.ValorOutrasDespesas).HasColumnName("VOUTRO").HasPrecision(15, 2);
            builder.Property(a => a.ValorImpostoImportacao).HasColumnName("VII").HasPrecision(15, 2);
            builder.Property(a => a.ValorDesconto).HasColumnName("VDESC").HasPrecision(15, 2);
            // When an inserted entity still holds the CLR default here, EF Core omits the column
            // and the database default of 0 applies. The column type is given as a literal string
            // instead of through HasPrecision.
            builder.Property(a => a.ValorBaseCalculoPIS).HasDefaultValue(0m).HasColumnName("VBCPIS").HasColumnType("numeric(15, 2)");
            builder.Property(a => a.AliquotaPIS).HasDefaultValue(0m).HasColumnName("PPIS").HasColumnType("numeric(5, 2)");
            builder.Property(a => a.ValorPIS).HasColumnName("VPIS").HasPrecision(15, 2);
            builder.Property(a => a.ValorBaseCalculoCOFINS).HasDefaultValue(0m).HasColumnName("VBCOFINS").HasColumnType("numeric(15, 2)");
            builder.Property(a => a.AliquotaCOFINS).HasDefaultValue(0m).HasColumnName("PCOFINS").HasColumnType("numeric(15, 2)");
            builder.Property(a => a.ValorCOFINS).HasColumnName("VCOFINS").HasPrecision(15, 2);
            builder.Property(a => a.ValorICMS).HasColumnName("VICMS").HasPrecision(15, 2);
            builder.Property(a => a.ValorICMSEstadoDestino).HasColumnName("VICMSUFDest").HasPrecision(15, 2);
            builder.Property(a => a.ValorFundoCombatePobreza).HasColumnName("VFCP").HasPrecision(15, 2);
            builder.Property(a => a.ValorFundoCombatePobrezaEstadoDestino).HasColumnName("VFCPUFDest").HasPrecision(15, 2);
            builder.Property(a => a.ValorICMSDesonaracao).HasColumnName("vICMSDeson").HasPrecision(15, 2);
            // On writing, true becomes 1 and false becomes 0. On reading, the expression returns
            // true for any non-zero integer and false for 0, with null treated as 0.
            builder.Property(a => a.IndicacaoDeducaoDesoneracao).HasConversion<int?>(v => v == true ? 1 : 0, v => (v ?? 0) != 0).HasColumnName("indDeduzDeson");
            builder.Property(a => a.ValorICMSSubstituicaoTributaria).HasColumnName("vICMSST").HasPrecision(15, 2);
            builder.Property(a => a.ValorICMSMonofasicoRetencao).HasColumnName("vICMSMonoRet").HasPrecision(15, 2);
            builder.Property(a => a.ValorFCPRetidoPorSubstituicaoTributaria).HasColumnName("vFCPST").HasPrecision(15, 2);
            builder.Property(a => a.ValorIPI).HasColumnName("vIPI").HasPrecision(15, 2);
            builder.Property(a => a.ValorIPIDevolucao).HasColumnName("vIPIDevol").HasPrecision(15, 2);

        }
    }
}
