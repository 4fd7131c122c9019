/*
 * Maps PromocaoCliente onto PROMOCAOCLIENTE, keyed by Id. Each row is tied to one
 * ClienteCadastrado through OidCliente and to one Promocao through OidPromocao.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Enterprise.Models.Configuration;

public class PromocaoClienteConfiguration : IEntityTypeConfiguration<PromocaoCliente>
{
    public void Configure(EntityTypeBuilder<PromocaoCliente> builder)
    {
        builder.ToTable("PROMOCAOCLIENTE").HasKey(i => i.Id);

        builder.Property(i => i.Id).HasColumnName("ID");
        builder.Property(i => i.OidPromocao).HasColumnName("RPROMOCAO");
        builder.Property(i => i.OidCliente).HasColumnName("OIDCLIENTE");

        // WithMany() takes no argument, so neither principal exposes a collection of these rows.
        builder.HasOne(e => e.ClienteCadastrado)
            .WithMany()
            .HasForeignKey(e => e.OidCliente);

        builder.HasOne(e => e.Promocao)
            .WithMany()
            .HasForeignKey(e => e.OidPromocao);
    }
}
