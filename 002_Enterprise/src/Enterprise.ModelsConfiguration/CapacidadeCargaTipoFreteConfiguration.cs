/*
 * Maps the CapacidadeCarga_TipoFrete table to its entity for EF Core, with a single-column key on
 * Id and each property bound to an upper-case column.
 */
using Enterprise.Models;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Enterprise.ModelsConfiguration
{
    public class CapacidadeCargaTipoFreteConfiguration : IEntityTypeConfiguration<CapacidadeCargaTipoFrete>
    {
        public void Configure(EntityTypeBuilder<CapacidadeCargaTipoFrete> builder)
        {
            // IdCapacidadeCarga and IdTipoFrete are mapped as plain columns, with no relationship
            // set up.
            builder.ToTable("CapacidadeCarga_TipoFrete").HasKey(f => f.Id);
            builder.Property(f => f.Id).HasColumnName("ID");
            builder.Property(f => f.IdCapacidadeCarga).HasColumnName("IDCAPACIDADECARGA");
            builder.Property(f => f.IdTipoFrete).HasColumnName("IDTIPOFRETE");
        }
    }
}
