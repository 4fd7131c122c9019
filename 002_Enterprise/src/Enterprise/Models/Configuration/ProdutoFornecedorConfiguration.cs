/*
 * Maps ProdutoFornecedor to the ProdForCad table, one row per product and supplier pair, with
 * internal code, check digit and supplier description columns.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Enterprise.Models.Configuration
{


    public class ProdutoFornecedorConfiguration : IEntityTypeConfiguration<ProdutoFornecedor>
    {
        public void Configure(EntityTypeBuilder<ProdutoFornecedor> builder)
        {
            // The composite key makes the pair of product code and supplier code unique. A product
            // can have many suppliers and a supplier many products, but the same pair cannot
            // appear twice.
            builder.ToTable("ProdForCad").HasKey(d => new
            {
                d.CodigoProduto,
                d.CodigoFornecedor
            });

            builder.Property(d => d.CodigoProduto)
                .HasColumnName("CodPro")
                .HasColumnType("varchar");

            builder.Property(d => d.CodigoInterno)
                .HasColumnName("codinterno");

            builder.Property(d => d.DigitoVerificador)
                .HasColumnName("DV");

            builder.Property(d => d.CodigoFornecedor)
                .HasColumnName("codfor");

            builder.Property(d => d.DescricaoFornecedor)
                .HasColumnName("descfor");

        }
    }
}
