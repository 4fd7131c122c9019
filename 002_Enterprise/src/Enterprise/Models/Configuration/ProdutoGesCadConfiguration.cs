/*
 * Maps ProdutoGesCad to PRODGESCAD, which holds, for each product code, an internal code, a check
 * digit and ten numbered text columns mapped to TextoTecnico through TextoTecnico10.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Enterprise.Models.Configuration
{


    public class ProdutoGesCadConfiguration : IEntityTypeConfiguration<ProdutoGesCad>
    {
        public void Configure(EntityTypeBuilder<ProdutoGesCad> builder)
        {
            // Keyed by product code alone, so the table holds at most one row per product, unlike
            // ProdForCad, which pairs the code with a supplier.
            builder.ToTable("PRODGESCAD").HasKey(d => d.CodigoProduto);

            builder.Property(d => d.CodigoProduto)
                .HasColumnName("CodPro")
                .HasColumnType("varchar");

            builder.Property(d => d.CodigoInterno)
                .HasColumnName("codinterno");

            builder.Property(d => d.DigitoVerificador)
                .HasColumnName("DV");

            // The first text property has no number while its column is TEXTO01, so TextoTecnico2
            // maps to TEXTO02 and so on, up to TextoTecnico10 on TEXTO10.
            builder.Property(d => d.TextoTecnico)
                .HasColumnName("TEXTO01");

            builder.Property(d => d.TextoTecnico2)
                .HasColumnName("TEXTO02");

            builder.Property(d => d.TextoTecnico3)
                .HasColumnName("TEXTO03");

            builder.Property(d => d.TextoTecnico4)
                .HasColumnName("TEXTO04");

            builder.Property(d => d.TextoTecnico5)
                .HasColumnName("TEXTO05");

            builder.Property(d => d.TextoTecnico6)
                .HasColumnName("TEXTO06");

            builder.Property(d => d.TextoTecnico7)
                .HasColumnName("TEXTO07");

            builder.Property(d => d.TextoTecnico8)
                .HasColumnName("TEXTO08");

            builder.Property(d => d.TextoTecnico9)
                .HasColumnName("TEXTO09");

            builder.Property(d => d.TextoTecnico10)
           .HasColumnName("TEXTO10");
        }
    }
}
