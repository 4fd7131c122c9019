/*
 * Maps the MUSPEDCTBSignatario entity to the MU_SPEDCTB_SIGNATARIO table for Entity Framework
 * Core, keyed by Id, and binds each property to an explicitly named column.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Enterprise.Models.Configuration;

public class MUSPEDCTBSignatarioConfiguration : IEntityTypeConfiguration<MUSPEDCTBSignatario>
{
    public void Configure(EntityTypeBuilder<MUSPEDCTBSignatario> builder)
    {
        builder.ToTable("MU_SPEDCTB_SIGNATARIO").HasKey(t => t.Id);
        builder.Property(t => t.Id).HasColumnName("ID");
        // Nome is the only property in this mapping given an explicit varchar column type; the
        // others keep the type EF Core infers from the property's CLR type.
        builder.Property(t => t.Nome).HasColumnType("varchar").HasColumnName("NOME");
        builder.Property(t => t.Cpf).HasColumnName("CPF");
        builder.Property(t => t.Email).HasColumnName("EMAIL");
        // Telefone is stored under the column name FONE, not a name derived from the property.
        builder.Property(t => t.Telefone).HasColumnName("FONE");
        builder.Property(t => t.Crc).HasColumnName("CRC");
        builder.Property(t => t.NumeroSequenciaCrc).HasColumnName("NUM_SEQ_CRC");
        builder.Property(t => t.OidPessoaJuridica).HasColumnName("RPESSOAJURIDICA");
        builder.Property(t => t.Programa).HasColumnName("PROGRAMA");
    }
}
