/*
 * Maps the per-client cashback control record onto the ControleCashback table and links it to its
 * detail rows, which have their own key and point back to it through the client's Oid.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Enterprise.Models.Configuration
{ 
    public class ControleCashbackConfiguration : IEntityTypeConfiguration<ControleCashback>
    {
        public void Configure(EntityTypeBuilder<ControleCashback> builder) {
            // Keying by OidCliente allows only one control row per client; a second row for the
            // same client conflicts with the first.
            builder.ToTable("ControleCashback")
                .HasKey(d => d.OidCliente);

            builder.Property(d => d.OidCliente)
                .HasColumnName("OidCliente");

            builder.Property(d => d.ValorInicial)
                .HasColumnName("ValorInicial");

            builder.Property(d => d.Saldo)
                .HasColumnName("Saldo");

            builder.Property(d => d.Validade)
                .HasColumnName("Validade");

            builder.Property(d => d.CNPJCPF)
                .HasColumnName("CNPJCPF");

            builder.Property(d => d.Utilizado)
                .HasColumnName("Utilizado");

            //Chave estrangeira - 1 para Muitos
            builder.HasMany(c => c.ControleCashbackDetalhe)
                .WithOne()
                .HasForeignKey(d => d.OidCliente);
        }
    }
}
