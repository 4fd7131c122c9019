/*
 * Maps distribution centers onto the FILIALCAD table, with OID as the key and explicit SQL column
 * types for each mapped property.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Enterprise.Models.Configuration
{
    public class CentroDeDistribuicaoConfiguration : IEntityTypeConfiguration<CentroDeDistribuicao>
    {
        public void Configure(EntityTypeBuilder<CentroDeDistribuicao> builder)
        {
            builder.ToTable("FILIALCAD")
                .HasKey(f => f.Oid);
            // These explicit types override what EF Core would otherwise infer from the property
            // types.
            builder.Property(f => f.Oid).HasColumnName("OID").HasColumnType("int");
            builder.Property(f => f.Nome).HasColumnName("NOME").HasColumnType("varchar");
            builder.Property(f => f.Filial).HasColumnName("FILIAL").HasColumnType("varchar");
        }
    }
}
