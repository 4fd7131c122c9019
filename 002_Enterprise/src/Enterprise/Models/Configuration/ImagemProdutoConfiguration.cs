/*
 * Maps ImagemProduto onto the ImagemProduto table, keyed by ID. Each row ties an image to a
 * product code, a name and an order, and the Video flag is converted to a decimal column.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Enterprise.Models.Configuration
{
    public class ImagemProdutoConfiguration : IEntityTypeConfiguration<ImagemProduto>
    {
        public void Configure(EntityTypeBuilder<ImagemProduto> builder)
        {
            builder.ToTable("ImagemProduto")
                .HasKey(e => e.Id);

            // Both text columns are typed varchar instead of the provider's default string type.
            builder.Property(e => e.CodigoProduto).HasColumnName("CodPro").HasColumnType("varchar");

            builder.Property(e => e.NomeDaImagem).HasColumnName("NOME").HasColumnType("varchar");


            builder.Property(e => e.Ordem).HasColumnName("ORDEM");

            builder.Property(e => e.ImagemDoProduto).HasColumnName("IMAGEM");

            builder.Property(e => e.Id).HasColumnName("ID");

            // A true value is written as 1.0 and anything else as 0.0. On reading, null or 0 gives
            // false and any other value gives true, so a stored 0.5 reads as true.
            builder.Property(e => e.Video)
                   .HasConversion<decimal?>(
                       v => v == true ? 1.0m : 0.0m,
                       v => v.HasValue && v.Value != 0.0m)
                   .HasColumnName("VIDEO");
        }
    }
}
