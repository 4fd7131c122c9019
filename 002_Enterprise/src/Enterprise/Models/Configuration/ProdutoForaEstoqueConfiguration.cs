/*
 * Maps ProdutoForaEstoque to the ForaEstFat table, keyed by Oid, with short column names for order
 * number, item, description, fiscal order number and Impoger.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Enterprise.Models.Configuration
{

   
    public class ProdutoForaEstoqueConfiguration : IEntityTypeConfiguration<ProdutoForaEstoque>
    {
        public void Configure(EntityTypeBuilder<ProdutoForaEstoque> builder)
        {
            // Declaring the trigger FORAESTFAT_I lets EF choose save statements that work on a
            // table that has triggers.
            builder.ToTable("ForaEstFat", f => f.HasTrigger("FORAESTFAT_I")).HasKey(i => i.Oid);

            // ValueGeneratedNever means the caller must set Oid before inserting; EF sends it as
            // given and expects no generated value back.
            builder.Property(i => i.Oid)
                .ValueGeneratedNever()
                .HasColumnName("OID");

            builder.Property(n => n.NumeroOrdem)
                .HasColumnName("numord");

            builder.Property(n => n.Item)
                .HasColumnName("item")
                .HasColumnType("varchar");

            builder.Property(n => n.Descricao)
                .HasColumnName("Descr")
                .HasColumnType("varchar");

            builder.Property(n => n.NumeroOrdemFiscal)
                .HasColumnName("Numordfis");

            builder.Property(n => n.Impoger)
                .HasColumnName("Impoger");

        }
    }
}
