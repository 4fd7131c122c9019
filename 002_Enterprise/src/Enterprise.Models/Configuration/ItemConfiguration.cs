/*
 * Maps the Item entity to the ITEM table for Entity Framework Core, binding each property to a
 * named column. It sets the Oid key, two audit timestamps filled by the server, and an
 * integer-backed deleted flag. It also declares four many-to-one links, to Classe, Escopo,
 * CriadoPor and AtualizadoPor, through their Oid foreign keys.
 */
using Enterprise.Models;
using Microsoft.EntityFrameworkCore;


namespace Enterprise.Models.Configuration
{
    public class ItemConfiguration : IEntityTypeConfiguration<Item>
    {

        public void Configure(Microsoft.EntityFrameworkCore.Metadata.Builders.EntityTypeBuilder<Item> builder)
        {

            builder.ToTable("ITEM").
                HasKey(i => i.Oid);

            builder.Property(i => i.Oid).HasColumnName("OID");

            builder.Property(i => i.Nome).HasColumnType("varchar").HasColumnName("NOME");
            builder.Property(i => i.Codigo).HasColumnType("varchar").HasColumnName("CODIGO");
            builder.Property(i => i.Observacao).HasColumnType("varchar").HasColumnName("OBSERVACAO");
            builder.Property(i => i.ClasseOid).HasColumnName("CID");
            // EF Core leaves a property out of the INSERT when it still holds its CLR default, so
            // an unset timestamp is filled by the server's GETDATE().
            builder.Property(i => i.CriadoEm)
                .HasColumnName("CRIADOEM")
                .HasDefaultValueSql("GETDATE()");
            builder.Property(i => i.AtualizadoEm)
                .HasColumnName("ATUALIZADOEM")
                .HasDefaultValueSql("GETDATE()");
            builder.Property(i => i.EscopoOid).HasColumnName("RESCOPO");

            builder.Property(i => i.CriadoPorOid).HasColumnName("CRIADOPOR");
            builder.Property(i => i.AtualizadoPorOid).HasColumnName("ATUALIZADOPOR");
            // The flag is stored as an integer: true writes 1 and false writes 0. On read, only 1
            // becomes true, so a stored 2 reads back as false.
            builder.Property(i => i.Excluido).HasConversion(v => v ? 1 : 0, v => v == 1).HasColumnName("EXCLUIDO");

            // Each WithMany() call has no argument, so the principal entity gets no collection of
            // items and the relationship is navigable only from Item.
            builder.HasOne(e => e.Classe)
                .WithMany()
                .HasForeignKey(e => e.ClasseOid);
            
            builder.HasOne(e => e.Escopo)
                .WithMany()
                .HasForeignKey(e => e.EscopoOid);
            
            builder.HasOne(e => e.CriadoPor)
                .WithMany()
                .HasForeignKey(e => e.CriadoPorOid);
            
            builder.HasOne(e => e.AtualizadoPor)
                .WithMany()
                .HasForeignKey(e => e.AtualizadoPorOid);
        }
    }
}
