/*
 * Maps the ChequeAVistaFrenteLoja entity onto the CHEVISTCAD table column by column, as a keyless
 * entity that EF Core can only read.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
namespace Enterprise.Models.Configuration;
public class ChequeAVistaFrenteLojaConfiguration : IEntityTypeConfiguration<ChequeAVistaFrenteLoja>
{
    public void Configure(EntityTypeBuilder<ChequeAVistaFrenteLoja> builder)
    {
        // HasNoKey means EF Core never tracks these rows, so SaveChanges cannot insert, update or
        // delete them; they come back only from queries.
        builder.ToTable("CHEVISTCAD").HasNoKey();
        
        builder.Property(a => a.Documento)
            .HasColumnName("documen")
            .HasColumnType("varchar");

        // Properties without HasColumnType, such as Valor, DataCache and NumeroOrdem, take the
        // column type EF Core infers from their CLR type.
        builder.Property(a => a.Valor)
            .HasColumnName("valor");

        builder.Property(a => a.DataCache)
            .HasColumnName("datache");

        builder.Property(a => a.Hora)
            .HasColumnName("hora")
            .HasColumnType("varchar");

        builder.Property(a => a.CgcCpf)
            .HasColumnName("cgccpf")
            .HasColumnType("varchar");

        builder.Property(a => a.NumeroCheque)
            .HasColumnName("numcheq")
            .HasColumnType("varchar");

        builder.Property(a => a.Filial)
            .HasColumnName("filial")
            .HasColumnType("varchar");

        builder.Property(a => a.Exportado)
            .HasColumnName("exportado")
            .HasColumnType("varchar");

        builder.Property(a => a.NumeroOrdem)
            .HasColumnName("NumOrd");
    }
}
