/*
 * Maps the revenue source entity to table FonteReceita with Id as primary key; its other
 * properties keep EF's conventional column names.
 */
using Enterprise.Models;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Enterprise.Models.Configuration
{
    public class FonteReceitaConfiguration : IEntityTypeConfiguration<FonteReceita>
    {
        public void Configure(EntityTypeBuilder<FonteReceita> builder)
        {
            builder.ToTable("FonteReceita")
                .HasKey(p => p.Id);

            builder.Property(a => a.Id)
                .HasColumnName("Id");
        }
    }
}
