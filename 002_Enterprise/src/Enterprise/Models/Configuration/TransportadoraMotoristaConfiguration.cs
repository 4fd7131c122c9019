/*
 * Maps a carrier's driver records onto the TRANSPMOTORISTA table, keyed by carrier code plus
 * CGC/CPF. The text fields for name, address, city, state, postal code, phone and notes are all
 * stored as varchar without a declared length.
 */
using Enterprise.Models;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Enterprise.Models.Configuration
{
    public class TransportadoraMotoristaConfiguration : IEntityTypeConfiguration<TransportadoraMotorista>
    {
        public void Configure(EntityTypeBuilder<TransportadoraMotorista> builder)
        {
            // Because the key is composite, a new driver needs both CodigoTransporte and CgcCpf
            // set before it is saved, and the same document number can be registered once under
            // each carrier.
            builder.ToTable("TRANSPMOTORISTA")
                .HasKey(t => new
                {
                    t.CodigoTransporte,
                    t.CgcCpf
                });
            
            builder.Property(t => t.CodigoTransporte)
                .HasColumnName("CODTRAN");

            builder.Property(t => t.CgcCpf)
                .HasColumnName("CGC_CPF");

            builder.Property(t => t.Nome)
                .HasColumnName("NOME")
                .HasColumnType("varchar");

            builder.Property(t => t.Endereco)
                .HasColumnName("ENDERECO")
                .HasColumnType("varchar");

            builder.Property(t => t.Bairro)
                .HasColumnName("BAIRRO")
                .HasColumnType("varchar");

            builder.Property(t => t.Cidade)
                .HasColumnName("CIDADE")
                .HasColumnType("varchar");

            builder.Property(t => t.Estado)
                .HasColumnName("ESTADO")
                .HasColumnType("varchar");

            builder.Property(t => t.Cep)
                .HasColumnName("CEP")
                .HasColumnType("varchar");

            builder.Property(t => t.Telefone)
                .HasColumnName("TELEFONE")
                .HasColumnType("varchar");
            
            // No column type is given for the registration and licence numbers, so their database
            // types follow from the properties' CLR types rather than the varchar used for the
            // text fields around them.
            builder.Property(t => t.NumeroRegistro)
                .HasColumnName("NUMEROREGISTRO");
            
            builder.Property(t => t.NumeroHabilitacao)
                .HasColumnName("NUMEROHABILITACAO");

            builder.Property(t => t.Observacao)
                .HasColumnName("Observacao")
                .HasColumnType("varchar");
        }
    }
}
