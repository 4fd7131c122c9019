/*
 * Maps PessoaBancaria to the PESSOABANCARIA table and names the columns for Tipo and the two
 * R-prefixed properties. Any property not listed keeps EF Core's default column name.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Enterprise.Models.Configuration
{
    public class PessoaBancariaConfiguration : IEntityTypeConfiguration<PessoaBancaria>
    {
        public void Configure(EntityTypeBuilder<PessoaBancaria> builder)
        {
            builder.ToTable("PESSOABANCARIA");

            builder.Property(c => c.Tipo).HasColumnName("TIPO");
            builder.Property(c => c.RModeloDeCheque).HasColumnName("RMODELODECHEQUE");
            builder.Property(c => c.RModeloFicha).HasColumnName("RMODELOFICHA");
        }
    }
}
