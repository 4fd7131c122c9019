/*
 * Maps the Unidade entity to the UNIDADE table, storing only Simbolo explicitly as a varchar
 * column. Its other properties and its key follow EF Core conventions.
 */
using Enterprise.Models;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Enterprise.Models.Configuration
{
    public class UnidadeConfiguration : IEntityTypeConfiguration<Unidade>
    {
        public void Configure(EntityTypeBuilder<Unidade> builder)
        {
            builder.ToTable("UNIDADE");
            
            builder.Property(u => u.Simbolo)
                .HasColumnName("SIMBOLO")
                .HasColumnType("varchar");
        }
    }
}
