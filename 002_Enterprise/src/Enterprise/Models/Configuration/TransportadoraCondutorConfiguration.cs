/*
 * Maps the drivers linked to a carrier onto the TABTRANFATCONDUTOR table. Each row is identified
 * by carrier code plus CPF, so one CPF can appear under several carriers but only once per
 * carrier.
 */
using Enterprise.Models;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Enterprise.Models.Configuration
{
    public class TransportadoraCondutorConfiguration : IEntityTypeConfiguration<TransportadoraCondutor>
    {
        public void Configure(EntityTypeBuilder<TransportadoraCondutor> builder)
        {
            builder.ToTable("TABTRANFATCONDUTOR")
                .HasKey(t => new { t.CodigoTran,  t.Cpf });

            builder.Property(t => t.CodigoTran)
                .HasColumnName("CodTran");

            // The name is stored as varchar without a length, so the provider's default length for
            // varchar applies.
            builder.Property(t => t.Nome)
                .HasColumnName("NOME")
                .HasColumnType("varchar");

            builder.Property(t => t.Cpf)
                .HasColumnName("CPF");
        }
    }
}
