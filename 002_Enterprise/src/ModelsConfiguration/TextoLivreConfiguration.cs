/*
 * Maps TextoLivre to the TexLivrFat table, storing each text in a varchar column.
 */
using Enterprise.Models;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Enterprise.ModelsConfiguration
{
    public class TextoLivreConfiguration : IEntityTypeConfiguration<TextoLivre>
    {
        public void Configure(EntityTypeBuilder<TextoLivre> builder)
        {

            // Item alone is the key. Two rows sharing an Item but differing in NumeroOrdem would
            // be treated by EF as the same entity.
            builder.ToTable("TexLivrFat")
                .HasKey(c => c.Item);

            builder.Property(t => t.NumeroOrdem).HasColumnName("NUMORD");
            builder.Property(t => t.Texto).HasColumnName("TEXTO")
                .HasColumnType("varchar");
            builder.Property(t => t.NumeroOrdemFiscal).HasColumnName("NUMORDFIS");
            builder.Property(t => t.Item).HasColumnName("ITEM");
        }
    }
}
