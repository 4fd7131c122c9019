/*
 * Maps ControleCreditoIcmsAtivoPermanente onto the CIAP table, keyed by Oid in the OIDCIAP column.
 * It fixes the branch code's width, gives the money columns a numeric(15, 2) type and stores
 * Processado as 1 or 0. The creation flag is saved as a nullable byte with a default of Manual.
 */
using Enterprise.Models;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Enterprise.ModelsConfiguration;

public class ControleCreditoIcmsAtivoPermanenteConfiguration : IEntityTypeConfiguration<ControleCreditoIcmsAtivoPermanente>
{
    public void Configure(EntityTypeBuilder<ControleCreditoIcmsAtivoPermanente> builder)
    {
        builder.ToTable("CIAP")
               .HasKey(ciap => ciap.Oid);

        builder.Property(p => p.Oid)
               .HasColumnName("OIDCIAP");

        // Required, fixed-width, non-Unicode column of two characters, with an empty string as its
        // default.
        builder.Property(p => p.CodigoFilial)
               .IsFixedLength()
               .HasDefaultValue(string.Empty)
               .IsUnicode(false)
               .IsRequired()
               .HasColumnName("Filial")
               .HasMaxLength(2)
               .IsUnicode(false);

        builder.Property(p => p.MesAnoCalculo)
               .HasColumnName("MesCalculo")
               .HasColumnType("datetime");

        // numeric(15, 2) holds up to 13 integer digits and 2 decimals, so 1234.567 is stored
        // rounded to 2 places.
        builder.Property(p => p.ValorTotalSaidas)
               .HasColumnName("ValTotalSaida")
               .HasColumnType("numeric(15, 2)");

        builder.Property(p => p.ValorTotalSaidasTributadas)
               .HasColumnName("ValTributadoSaida")
               .HasColumnType("numeric(15, 2)");
        // A non-nullable bool stored as an int. Any stored value other than 1 reads back as false.
        builder.Property(p => p.Processado)
               .HasColumnName("Processado")
               .HasConversion(
                to => to ? 1 : 0,
                from => from == 1
               );
        builder.Property(p => p.DataHoraProcessamento)
               .HasColumnName("DhProcessamento")
               .HasColumnType("datetime");
        // The enum goes through byte?, and null is kept as null. Because the property is nullable,
        // a null value on insert leaves the column to the database default, Manual.
        builder.Property(p => p.FlagCriacao)
               .HasColumnName("FlagCriacao")
               .HasDefaultValue(CreditoIcmsAtivoPermanenteFlagCriacao.Manual)
               .HasConversion<byte?>(
                to => to.HasValue ? (byte)to : null,
                from => from.HasValue ? (CreditoIcmsAtivoPermanenteFlagCriacao)from.Value : null
               );
        builder.Property(p => p.UsuarioOid)
               .HasColumnName("OIDUsuario");
    }
}
