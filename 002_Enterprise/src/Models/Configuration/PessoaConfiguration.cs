/*
 * Maps Pessoa to the PESSOA table.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Enterprise.Models.Configuration
{
    public class PessoaConfiguration : IEntityTypeConfiguration<Pessoa>
    {
        public void Configure(EntityTypeBuilder<Pessoa> builder)
        {
            builder.ToTable("PESSOA");

            // Both string properties use the varchar column type instead of the provider's default
            // type for strings.
            builder.Property(p => p.RazaoSocial).HasColumnType("varchar").HasColumnName("RAZAOSOCIAL");
            builder.Property(p => p.Identificador).HasColumnType("varchar").HasColumnName("IDENTIFICADOR");
        }
    }
}
