/*
 * Maps each cashback detail entry onto the ControleCashbackDetalhe table with its own generated
 * identifier; the link to the client's control record is declared from the other side, in
 * ControleCashbackConfiguration.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Enterprise.Models.Configuration
{
    public class ControleCashbackDetalheConfiguration : IEntityTypeConfiguration<ControleCashbackDetalhe>
    {
        public void Configure(EntityTypeBuilder<ControleCashbackDetalhe> builder) {
            builder.ToTable("ControleCashbackDetalhe")
                .HasKey(d => d.Id);

            // With ValueGeneratedOnAdd, EF Core leaves Id for the database to fill on insert while
            // it still holds its default value (for example 0 for an integer), then reads the
            // generated value back after saving.
            builder.Property(d => d.Id)
                .HasColumnName("ID")
                .ValueGeneratedOnAdd();

            // This is the foreign key configured in ControleCashbackConfiguration, so each detail
            // joins to a ControleCashback row through the same client Oid.
            builder.Property(d => d.OidCliente)
                .HasColumnName("OidCliente");

            builder.Property(d => d.IdentificadorOperacao)
                .HasColumnName("IdentificadorOperacao");

            builder.Property(d => d.Valor)
                .HasColumnName("Valor");

            builder.Property(d => d.Observacao)
                .HasColumnName("Observacao");

            builder.Property(d => d.CriadoEm)
                .HasColumnName("CriadoEm");

            builder.Property(d => d.OidUsuario)
                .HasColumnName("OidUsuario");

            builder.Property(d => d.Tipo)
                .HasColumnName("Tipo");
        }
    }
}
