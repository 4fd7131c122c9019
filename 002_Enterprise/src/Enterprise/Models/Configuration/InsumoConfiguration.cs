/*
 * Maps Insumo onto the Insumo table, naming each column and fixing SQL types for its codes and tax
 * rate. Reference columns carry an R prefix, for example CategoriaOid in RCATEGORIA and UnidadeOid
 * in RUNIDADE.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Enterprise.Models.Configuration
{
    public class InsumoConfiguration : IEntityTypeConfiguration<Insumo>
    {
        public void Configure(EntityTypeBuilder<Insumo> builder)
        {
            builder.ToTable("Insumo");
            builder.Property(c => c.CategoriaOid).HasColumnName("RCATEGORIA");
            builder.Property(c => c.UnidadeOid).HasColumnName("RUNIDADE");
            // The code, formula, NCM and IPI columns are all typed varchar instead of the
            // provider's default string type.
            builder.Property(c => c.CodigoExterno).HasColumnName("CODIGOEXTERNO").HasColumnType("varchar");
            builder.Property(c => c.Oid).HasColumnName("OID");
            builder.Property(c => c.Formula).HasColumnName("FORMULA").HasColumnType("varchar");
            // TipoInsumoOid, like the other Oid references, is mapped only as a column. No
            // relationship is declared here.
            builder.Property(c => c.TipoInsumoOid).HasColumnName("RTIPOINSUMO");
            builder.Property(c => c.CodigoNCM).HasColumnName("CODIGONCM").HasColumnType("varchar");
            builder.Property(c => c.CodigoExtIPI).HasColumnName("CODIGOEXTIPI").HasColumnType("varchar");
            // Precision 5 with scale 2 holds values up to 999.99, for example 18.00.
            builder.Property(p => p.AliquotaICMS).HasColumnName("ALIQUOTAICMS").HasPrecision(5, 2);
        }
    }
}
