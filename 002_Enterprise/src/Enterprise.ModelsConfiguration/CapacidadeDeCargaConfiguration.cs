/*
 * Maps the CAPACIDADECARGA table to its entity in EF Core, with a key on Id and each property
 * bound to a named column.
 */
using Enterprise.Models;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Enterprise.ModelsConfiguration;

public class CapacidadeDeCargaConfiguration : IEntityTypeConfiguration<CapacidadeDeCarga>
{
    public void Configure(EntityTypeBuilder<CapacidadeDeCarga> builder)
    {
        builder.ToTable("CAPACIDADECARGA").HasKey(f => f.Id);
        builder.Property(f => f.Id).HasColumnName("ID");
        // HasColumnType("varchar") gives no length, so the column type is used exactly as written;
        // only Filial and Observacao set a type, and the rest keep the provider's default.
        builder.Property(f => f.Filial).HasColumnName("FILIAL").HasColumnType("varchar");
        builder.Property(f => f.Data).HasColumnName("DATA");
        builder.Property(f => f.Capacidade).HasColumnName("CAPACIDADE");
        builder.Property(f => f.Observacao).HasColumnName("OBSERVACAO").HasColumnType("varchar");
        builder.Property(f => f.AtualizadoEm).HasColumnName("ATUALIZADOEM");
        // The Usuario property is stored in RUSUARIO, not in a column of the same name.
        builder.Property(f => f.Usuario).HasColumnName("RUSUARIO");
        builder.Property(f => f.Encaixe).HasColumnName("ENCAIXE");
        builder.Property(f => f.Bloqueado).HasColumnName("Bloqueado");
    }
}
