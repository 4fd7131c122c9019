/*
 * Maps postal-code records from CEP as a keyless entity type and links each record to a city and a
 * neighborhood category through its reference columns.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Enterprise.Models.Configuration
{
    public class CepConfiguration : IEntityTypeConfiguration<Cep>
    {
        public void Configure(EntityTypeBuilder<Cep> builder)
        {
            // With no key, EF Core does not track these rows, so they can be queried but not
            // inserted, updated or deleted through the context.
            builder.ToTable("CEP")
                .HasNoKey();
            builder.Property(e => e.CodigoCep).HasColumnName("CEP");
            builder.Property(e => e.Logradouro).HasColumnName("LOGRADOURO");
            builder.Property(e => e.Bairro).HasColumnName("BAIRRO");
            builder.Property(e => e.NomeCidade).HasColumnName("CIDADE");
            builder.Property(e => e.UF).HasColumnName("UF");
            builder.Property(e => e.CidadeOid).HasColumnName("RCIDADE");
            builder.Property(e => e.CategoriaBairroOid).HasColumnName("RBAIRRO");

            builder.HasOne(e => e.Cidade)
                .WithMany()
                .HasForeignKey(e => e.CidadeOid);

            builder.HasOne(e => e.CategoriaBairro)
                .WithMany()
                .HasForeignKey(e => e.CategoriaBairroOid);
        }
    }
}
