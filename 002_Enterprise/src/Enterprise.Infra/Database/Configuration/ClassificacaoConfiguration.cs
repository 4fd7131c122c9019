/*
 * Maps Classificacao, keyed by Oid, as a link row joining one Item to one Categoria through the
 * RITEM and RCATEGORIA columns.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
namespace Enterprise.Models.Configuration;
public class ClassificacaoConfiguration : IEntityTypeConfiguration<Classificacao>
{
    public void Configure(EntityTypeBuilder<Classificacao> builder)
    {
        builder.ToTable("CLASSIFICACAO")
            .HasKey(c => c.Oid);

        builder.Property(c => c.ItemOid)
            .HasColumnName("RITEM");
        
        builder.Property(c => c.CategoriaOid)
            .HasColumnName("RCATEGORIA");
        
        builder.HasOne(c => c.Item)
            .WithMany(i => i.Classificacoes)
            .HasForeignKey(c => c.ItemOid);

        // WithMany() without a navigation makes this link one-way: Categoria has no collection
        // back to Classificacao, unlike Item.Classificacoes.
        builder.HasOne(c => c.Categoria)
            .WithMany()
            .HasForeignKey(c => c.CategoriaOid);
    }
}
