/*
 * Maps Vendedor to VENDEDOCAD for Entity Framework Core, with Codigo (CODVEND) as key and varchar
 * text columns. Inativo goes through a numeric-to-bool conversion. Each vendedor links to one
 * Pessoa, whose Vendedores collection holds the other side of that relationship.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Enterprise.Models.Configuration
{
    /// <summary>
    /// Configuração da classe <see cref="Models.Vendedor"/>.
    /// </summary>
    public class VendedorConfiguration : IEntityTypeConfiguration<Vendedor>
    {
        public void Configure(EntityTypeBuilder<Vendedor> builder)
        {
            builder
               .ToTable("VENDEDOCAD")
               .HasKey(d => d.Codigo);

            builder.Property(d => d.Codigo)
               .HasColumnName("CODVEND")
               .HasColumnType("varchar");

            builder.Property(d => d.Nome)
                .HasColumnName("NOME")
                .HasColumnType("varchar");

            builder.Property(d => d.AreaDeVenda)
              .HasColumnName("AREAVEND");

            builder.Property(d => d.CodigoFilial)
                .HasColumnName("FILIAL")
                .HasColumnType("varchar");

            builder.Property(d => d.CodigoGerente)
                .HasColumnName("CODGER")
                .HasColumnType("varchar");

            builder.Property(d => d.Senha)
                .HasColumnName("SENHAVEN")
                .HasColumnType("varchar");

            builder.Property(d => d.PessoaOid)
                .HasColumnName("RPESSOA");

            builder.Property(d => d.TipoComissao)
                .HasColumnName("TIPOCOMI")
                .HasColumnType("varchar");

            // Inativo is stored as a nullable decimal. On write, true becomes 1 and anything else
            // becomes 0. On read, null counts as 0 and any non-zero value means true, so stored 1
            // or 2 read back true, while null or 0 read back false.
            builder.Property(d => d.Inativo)
                .HasColumnName("Inativo")
                .HasConversion<decimal?>(a => a == true ? 1m : 0m, a => (a ?? 0m) != 0m);

            builder
                .HasOne(d => d.Pessoa)
                .WithMany(d => d.Vendedores)
                .HasForeignKey(d => d.PessoaOid);
        }
    }
}
