/*
 * Maps registered clients onto CLIENTECAD, keyed by the OID column, with client code, names,
 * CPF/CNPJ document and category reference under their legacy column names.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Enterprise.Models.Configuration
{
    public class ClienteCadastradoConfiguration : IEntityTypeConfiguration<ClienteCadastrado>
    {
        public void Configure(EntityTypeBuilder<ClienteCadastrado> builder)
        {
            builder
                .ToTable("CLIENTECAD")
                .HasKey(c => c.Id);

            builder.Property(i => i.Id).HasColumnName("OID");
            builder.Property(i => i.CodigoCliente).HasColumnName("CODCLIE");
            builder.Property(i => i.Nome).HasColumnName("NOME");
            builder.Property(i => i.RazaoSocial).HasColumnName("RAZSOC");
            // The CPF or CNPJ number sits in the column named CGC.
            builder.Property(i => i.CPFCNPJ).HasColumnName("CGC");
            builder.Property(i => i.CategoriaOid).HasColumnName("CID");
        }
    }
}
