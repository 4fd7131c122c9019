/*
 * Maps ReinfR2099 to the reinf_r2099 table, keyed by Oid, binding the responsible person's name,
 * CPF, phone and email properties to uppercase columns.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Enterprise.Models.Configuration;

public class ReinfR2099Configuration : IEntityTypeConfiguration<ReinfR2099>
{
    public void Configure(EntityTypeBuilder<ReinfR2099> builder)
    {
        builder.ToTable("reinf_r2099").HasKey(d => d.Oid);
        builder.Property(d => d.Oid).HasColumnName("OID");

        // None of these properties sets a column type, so the provider's default mapping for each
        // property type applies.
        builder.Property(d => d.ResponsavelNome).HasColumnName("RESPONSAVELNOME");
        builder.Property(d => d.ResponsavelCpf).HasColumnName("RESPONSAVELCPF");
        builder.Property(d => d.ResponsavelTelefone).HasColumnName("RESPONSAVELTELEFONE");
        builder.Property(d => d.ResponsavelEmail).HasColumnName("RESPONSAVELEMAIL");
    }
}
