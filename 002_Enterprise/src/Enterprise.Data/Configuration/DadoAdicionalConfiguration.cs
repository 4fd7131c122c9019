/*
 * Maps additional-data definitions to the DADOADICIONAL table. Each row holds a value with its
 * maximum, minimum, restriction and mask, and points to a Categoria through RTIPO and to an Item
 * through RITEM. Aditivo rows hang off it as a collection.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Enterprise.Models.Configuration;

/// <summary>
/// Entidade de DadoAdicional
/// </summary>
public class DadoAdicionalConfiguration : IEntityTypeConfiguration<DadoAdicional>
{
    public void Configure(EntityTypeBuilder<DadoAdicional> builder)
    {
        // Nome da tabela
        builder.ToTable("DADOADICIONAL")
            // Chave primária 
            .HasKey(d => d.Oid);
        // Colunas
        builder.Property(d => d.Oid)
            .HasColumnName("OID");
        builder.Property(d => d.Valor)
            .HasColumnName("VALOR")
            .HasColumnType("varchar");
        builder.Property(d => d.Maximo)
            .HasColumnName("MAXIMO");
        // The property Minino is mapped to the MINIMO column, so Minino and Maximo round-trip to
        // MINIMO and MAXIMO.
        builder.Property(d => d.Minino)
            .HasColumnName("MINIMO");
        builder.Property(d => d.Restricao)
            .HasColumnName("RESTRICAO");
        builder.Property(d => d.Mascara)
            .HasColumnName("MASCARA")
            .HasColumnType("varchar");
        // Colunas de ID
        builder.Property(d => d.CategoriaOid)
            .HasColumnName("RTIPO");
        builder.Property(d => d.ItemOid)
            .HasColumnName("RITEM");
        // Relacionamentos
        builder.HasOne<Categoria>(e => e.Categoria)
            .WithMany()
            .HasForeignKey(e => e.CategoriaOid);
        builder.HasOne<Item>(e => e.Item)
            .WithMany()
            .HasForeignKey(e => e.ItemOid);
        // No foreign key is named for Aditivos, so EF Core picks the key property on Aditivo by
        // convention from its DadoAdicional navigation.
        builder.HasMany<Aditivo>(d => d.Aditivos)
            .WithOne(e => e.DadoAdicional);
    }
}
