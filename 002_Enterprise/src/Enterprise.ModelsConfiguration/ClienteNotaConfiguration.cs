/*
 * Maps the ClienteNota table to its entity, keyed by order number, setting column names and the
 * SQL types of its text and numeric columns.
 */
using Enterprise.Models;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Enterprise.ModelsConfiguration
{
    public class ClienteNotaConfiguration : IEntityTypeConfiguration<ClienteNota>
    {
        public void Configure(EntityTypeBuilder<ClienteNota> builder)
        {
            // Because NumeroPedido is the key, EF allows at most one ClienteNota per order number,
            // stored in the NumPed column.
            builder.ToTable("ClienteNota").HasKey(c => c.NumeroPedido);
            builder.Property(c => c.NumeroPedido).HasColumnName("NumPed");
            // IsUnicode(false) with HasMaxLength makes these varchar(n) columns rather than
            // nvarchar.
            builder.Property(c => c.Nome).HasColumnName("NOME").HasMaxLength(254).IsUnicode(false);
            builder.Property(c => c.Cnpj).HasColumnName("CNPJ").HasMaxLength(20).IsUnicode(false);
            builder.Property(c => c.Endereco).HasColumnName("Endereco").HasMaxLength(254).IsUnicode(false);
            builder.Property(c => c.Bairro).HasColumnName("Bairro").HasMaxLength(254).IsUnicode(false);
            builder.Property(c => c.Cidade).HasColumnName("Cidade").HasMaxLength(254).IsUnicode(false);
            // UF and CEP are fixed-length char(2) and char(8), so stored values are padded with
            // spaces when shorter.
            builder.Property(c => c.Uf).HasColumnName("UF").HasMaxLength(2).IsFixedLength().IsUnicode(false);
            builder.Property(c => c.Cep).HasColumnName("CEP").HasMaxLength(8).IsFixedLength().IsUnicode(false);
            builder.Property(c => c.Telefone).HasColumnName("Fone").HasMaxLength(24).IsUnicode(false);
            // numeric(1, 0) holds one whole digit, from -9 to 9.
            builder.Property(c => c.Contribuinte).HasColumnName("Contribuinte").HasColumnType("numeric(1, 0)");
            builder.Property(c => c.InscricaoEstadual).HasColumnName("InscrEst").HasMaxLength(17).IsUnicode(false);
            // ClienteOid reads the CodClie column; no navigation to a client entity is configured
            // here.
            builder.Property(c => c.ClienteOid).HasColumnName("CodClie");
        }
    }
}
