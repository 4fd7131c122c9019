/*
 * Maps CaixaBancaria to the CAIXABANCARIA table. The Tipo enum is written to TIPO as a double and
 * cast back on read, so a stored 2.0 becomes enum value 2.
 */
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Microsoft.EntityFrameworkCore;

namespace Enterprise.Models.Configuration
{
    public class CaixaBancariaConfiguration : IEntityTypeConfiguration<CaixaBancaria>
    {
        public void Configure(EntityTypeBuilder<CaixaBancaria> builder)
        {
            builder.ToTable("CAIXABANCARIA");
            builder.Property(c => c.Tipo)
                .HasColumnName("TIPO")
                .HasConversion(to => (double)to, from => (TipoDeCaixaBancaria)from);
            builder.Property(c => c.ItemOid).HasColumnName("RITEM");
        }
    }
}
