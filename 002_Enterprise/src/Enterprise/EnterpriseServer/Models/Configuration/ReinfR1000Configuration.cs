/*
 * Maps ReinfR1000 to the reinf_r1000 table, keyed by Oid, binding its name and contact properties
 * to uppercase columns.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Enterprise.Models.Configuration;

public class ReinfR1000Configuration : IEntityTypeConfiguration<ReinfR1000>
{
    public void Configure(EntityTypeBuilder<ReinfR1000> builder)
    {
        builder.ToTable("reinf_r1000").HasKey(d => d.Oid);
        builder.Property(d => d.Oid).HasColumnName("OID");

        // Only Nome gets an explicit varchar store type; the contact columns keep the provider's
        // default type for their property types.
        builder.Property(d => d.Nome).HasColumnName("NOME").HasColumnType("varchar");
        builder.Property(d => d.ContatoCpf).HasColumnName("CONTATOCPF");
        builder.Property(d => d.ContatoTelefone).HasColumnName("CONTATOTELEFONE");
        builder.Property(d => d.ContatoCelular).HasColumnName("CONTATOCELULAR");
        builder.Property(d => d.ContatoEmail).HasColumnName("CONTATOEMAIL");
        builder.Property(d => d.ContatoNome).HasColumnName("CONTATONOME");
    }
}
