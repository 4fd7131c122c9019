/*
 * Maps ItemAutorizado to the ItemAutorizado table with Oid as its primary key, renaming each
 * listed property to an upper-case column. Properties ending in Oid are stored in columns prefixed
 * with R.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Enterprise.Models.Configuration
{
    public class ItemAutorizadoConfiguration : IEntityTypeConfiguration<ItemAutorizado>
    {
        public void Configure(EntityTypeBuilder<ItemAutorizado> builder)
        {
            builder.ToTable("ItemAutorizado")
                .HasKey(i => i.Oid);

            builder.Property(i => i.Oid)
                .HasColumnName("OID");

            builder.Property(i => i.OidPessoa)
                .HasColumnName("RPESSOA");

            builder.Property(i => i.OidItem)
                .HasColumnName("RITEM");

            builder.Property(i => i.OidAprovadoPor)
                .HasColumnName("RAPROVADOPOR");

            builder.Property(i => i.OidCanceladoPor)
                .HasColumnName("RCANCELADOPOR");

            builder.Property(i => i.Observacao)
                .HasColumnName("OBSERVACAO");

            builder.Property(i => i.Codigo)
                .HasColumnName("CODIGO");

            // Cancelado and Aprovado have no value converter here, so their values are stored in
            // the CLR type EF maps by default, unlike the flags converted to decimal 1 or 0 in
            // InventarioColetorConfiguration.
            builder.Property(i => i.Cancelado)
                .HasColumnName("CANCELADO");

            builder.Property(i => i.Aprovado)
                .HasColumnName("APROVADO");
        }
    }
}
