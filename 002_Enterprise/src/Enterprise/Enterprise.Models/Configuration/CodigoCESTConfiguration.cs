/*
 * Maps CEST codes onto the CodigoCest table, using the code as primary key and storing its
 * description.
 */
namespace Enterprise.Models.Configuration
{
    using Microsoft.EntityFrameworkCore;
    using Microsoft.EntityFrameworkCore.Metadata.Builders;

    public class CodigoCESTConfiguration : IEntityTypeConfiguration<CodigoCEST>
    {
        public void Configure(EntityTypeBuilder<CodigoCEST> builder)
        {
            // Keying on the code means each CEST code appears at most once.
            builder.ToTable("CodigoCest").HasKey(d => d.Codigo);

            builder.Property(d => d.Codigo).HasColumnName("codigo");
            builder.Property(d => d.Descricao).HasColumnName("DESCRICAO");
        }
    }
}
