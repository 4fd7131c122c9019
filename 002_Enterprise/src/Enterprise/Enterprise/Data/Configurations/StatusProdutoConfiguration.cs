/*
 * Maps StatusProduto onto the StatProCad table, using CodigoStatus (column codigo) as the primary
 * key, and renames the description, type and commission columns.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Enterprise.Models.Configuration
{
    public class StatusProdutoConfiguration : IEntityTypeConfiguration<StatusProduto>
    {
        public void Configure(EntityTypeBuilder<StatusProduto> builder)
        {
            builder.ToTable("StatProCad").HasKey(d => d.CodigoStatus);
            builder.Property(d => d.CodigoStatus).HasColumnName("codigo");
            builder.Property(d => d.Descricao).HasColumnName("DESCRICAO");
            builder.Property(d => d.Tipo).HasColumnName("tipo");
            // Precision 6,2 allows commission percentages up to 9999.99, with two decimal places.
            builder.Property(d => d.PercentualDeComissão).HasColumnName("PERCCOMISSAO").HasPrecision(6, 2);
        }
    }
}
