/*
 * Maps PreCadastroProduto to the PreCadastroProduto table, keyed by the product code. It also
 * names the columns for Disponibilidade and the ICMS and MVA values.
 */
using Microsoft.EntityFrameworkCore;
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Enterprise.Models.Configuration
{
    public class PreCadastroProdutoConfiguration : IEntityTypeConfiguration<PreCadastroProduto>
    {
        public void Configure(EntityTypeBuilder<PreCadastroProduto> builder)
        {
            // CodigoProduto is the primary key, so each CodPro value identifies exactly one row.
            // Because the column is varchar, codes are stored and matched as text, not as numbers.
            builder.ToTable("PreCadastroProduto")
                .HasKey(c => c.CodigoProduto);

            builder.Property(c => c.CodigoProduto).HasColumnType("varchar").HasColumnName("CodPro");
            builder.Property(c => c.Disponibilidade).HasColumnName("DISPONIBILIDADE");
            builder.Property(c => c.BaseICMS).HasColumnName("BASEICMS");
            builder.Property(c => c.AliquotaICMS).HasColumnName("ALIQICMS");
            builder.Property(c => c.MargemValorAgregado).HasColumnName("MVA");
            builder.Property(c => c.BaseICMSST).HasColumnName("BASEICMSST");
            builder.Property(c => c.AliquotaICMSST).HasColumnName("ALIQICMSST");
        }
    }
}
