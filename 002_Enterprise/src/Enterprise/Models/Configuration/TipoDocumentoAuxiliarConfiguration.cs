/*
 * Maps TipoDocumentoAuxiliar onto the Documento_Aux table as a keyless entity, binding each
 * property to its column name.
 */
using Microsoft.EntityFrameworkCore;

namespace Enterprise.Models.Configuration;

public class TipoDocumentoAuxiliarConfiguration : IEntityTypeConfiguration<TipoDocumentoAuxiliar>
{
    public void Configure(Microsoft.EntityFrameworkCore.Metadata.Builders.EntityTypeBuilder<TipoDocumentoAuxiliar> builder)
    {
        builder.ToTable("Documento_Aux");
        // Keyless entity types are query-only in EF Core: rows can be read but not tracked, so
        // SaveChanges cannot insert, update or delete them.
        builder.HasNoKey();

        //CONFIGURAÇÃO DAS PROPRIEDADES
        builder.Property(p => p.Oid)
            .HasColumnName("Oid");

        builder.Property(p => p.CategoriaOid)
            .HasColumnName("Cid");

        builder.Property(p => p.TipoOid)
            .HasColumnName("Tipo");

        builder.Property(p => p.Nome)
            .HasColumnName("Documen");

        builder.Property(p => p.CampoObrigatorio)
            .HasColumnName("CampoObrigatorio");
    }
}
