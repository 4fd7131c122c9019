/*
 * Maps sales channels to the upper-case CANALVENDA table and names every column explicitly, so the
 * property names need not match the database.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Enterprise.Models.Configuration
{
    public class CanalVendaConfiguration : IEntityTypeConfiguration<CanalVenda>
    {
        public void Configure(EntityTypeBuilder<CanalVenda> builder)
        {
            // Id is set as the key here rather than left to EF Core's conventions.
            builder.ToTable("CANALVENDA")
                .HasKey(d => d.Id);
            builder.Property(d => d.Id).HasColumnName("ID");
            builder.Property(d => d.Descricao).HasColumnName("DESCRICAO");
            builder.Property(d => d.Inativo).HasColumnName("INATIVO");
        }
    }
}
