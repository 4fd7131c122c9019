/*
 * Maps ProdutoFormula to the ProdutoFormula table with Id as primary key, giving each property its
 * abbreviated upper-case column name.
 */
using Enterprise.Models;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Enterprise.ModelsConfiguration
{
    public class ProdutoFormulaConfiguration : IEntityTypeConfiguration<ProdutoFormula>
    {
        public void Configure(EntityTypeBuilder<ProdutoFormula> builder)
        {
            builder.ToTable("ProdutoFormula")
                .HasKey(c => c.Id);

            builder.Property(c => c.Id).HasColumnName("ID");
            builder.Property(c => c.CodigoProduto).HasColumnName("CODPRO");
            builder.Property(c => c.CodigoProdutoComponente).HasColumnName("CODPROCOMPONENTE");
            builder.Property(c => c.CodigoCor).HasColumnName("CODCOR");
            builder.Property(c => c.Unidade).HasColumnName("UNIDADE");
            // Precision 18 with scale 3 allows 15 integer digits and three decimal places, so a
            // quantity like 1.2345 cannot be stored exactly.
            builder.Property(c => c.Quantidade).HasColumnName("QUANTIDADE")
                                                           .HasPrecision(18, 3);
            builder.Property(c => c.AtualizadoEm).HasColumnName("ATUALIZADOEM");
        }
    }
}
