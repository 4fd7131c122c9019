/*
 * Maps Comunicacao onto the COMUNICACAO table and links each row to an Endereco, a Categoria and
 * an Item. Only the Item relationship has a collection on the other side, Item.Comunicacoes.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Enterprise.Models.Configuration
{
    public class ComunicacaoConfiguration : IEntityTypeConfiguration<Comunicacao>
    {
        public void Configure(EntityTypeBuilder<Comunicacao> builder)
        {
            builder.ToTable("COMUNICACAO")
                .HasKey(c => c.Oid);
            // The database does not generate Oid, so the application must set a unique key before
            // each insert.
            builder.Property(c => c.Oid).HasColumnName("OID").ValueGeneratedNever();
            builder.Property(c => c.Valor).HasColumnName("VALOR");
            builder.Property(c => c.EnderecoOid).HasColumnName("RENDERECO");
            builder.Property(c => c.CategoriaOid).HasColumnName("RTIPO");
            builder.Property(c => c.ItemOid).HasColumnName("RITEM");
            // EF Core does not send Ident in inserts or updates. It reads the value back from the
            // database after each insert and each update.
            builder.Property(a => a.Ident).HasColumnName("IDENT").ValueGeneratedOnAddOrUpdate();
            builder.HasOne(e => e.Endereco)
                .WithMany()
                .HasForeignKey(e => e.EnderecoOid);
            builder.HasOne(e => e.Categoria)
                .WithMany()
                .HasForeignKey(e => e.CategoriaOid);
            builder.HasOne(e => e.Item)
                .WithMany(i => i.Comunicacoes)
                .HasForeignKey(e => e.ItemOid);
        }
    }
}
