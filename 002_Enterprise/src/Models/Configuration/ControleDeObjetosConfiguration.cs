/*
 * Maps the object control entity onto the CONTROLEDEOBJETOS table, naming its columns and storing
 * the key and text values as varchar.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Enterprise.Models.Configuration
{
    public class ControleDeObjetosConfiguration : IEntityTypeConfiguration<ControleDeObjetos>
    {
        public void Configure(EntityTypeBuilder<ControleDeObjetos> builder)
        {
            builder.ToTable("CONTROLEDEOBJETOS");


                builder.Property(c => c.Oid)
                .HasColumnName("OID");

            // varchar is given without a length, so the column size depends on how the provider
            // handles a bare varchar type.
            builder.Property(c => c.Chave)
                .HasColumnName("CHAVE")
                .HasColumnType("varchar");

           builder.Property(c => c.Texto)
                .HasColumnName("TEXTO")
                .HasColumnType("varchar");
        }
    }
}
