/*
 * Maps DetalheDeNota to the DetalheDeNota table keyed by OID. It renames the r-prefixed id columns
 * and declares two reference relationships whose details are left to EF Core conventions.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;



namespace Enterprise.Models.Configuration
{
    public class DetalheDeNotaConfiguration : IEntityTypeConfiguration<DetalheDeNota>
    {
        public void Configure(EntityTypeBuilder<DetalheDeNota> builder)
        {
            builder.ToTable("DetalheDeNota").HasKey(a => a.Oid);

            builder.Property(a => a.Oid).HasColumnName("OID");
            builder.Property(c => c.DocumentoDeOrigemOid).HasColumnName("rDocDeOrigem");
            builder.Property(c => c.UnidadeOid).HasColumnName("rUnidade");
            // ProdutoOid is only a column; no navigation to a product is configured here.
            builder.Property(c => c.ProdutoOid).HasColumnName("rProduto");
            builder.Property(c => c.Quantidade).HasColumnName("Quantidade");
            builder.Property(c => c.Descricao).HasColumnName("Descricao").HasColumnType("varchar");
            builder.Property(c => c.ValorUnitario).HasColumnName("Valorunitario");

          
            // Only the navigation is named. The foreign key and inverse side come from EF Core
            // conventions, so renaming DocumentoDeOrigemOid or this navigation can change which
            // column is used.
            builder.HasOne(d => d.DocumentoDeOrigem);

            builder.HasOne(d => d.Unidade);

          
        }
    }
}
