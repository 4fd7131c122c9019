/*
 * Maps freight modality rows to MODALIDADEFRETE, keyed by Id; because Id gets no explicit column
 * name, EF Core's convention names that column after the property, while the other three columns
 * are named here.
 */
using Enterprise.Models;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Enterprise.ModelsConfiguration;

public class ModalidadeFreteConfiguration : IEntityTypeConfiguration<ModalidadeFrete>
{
    public void Configure(EntityTypeBuilder<ModalidadeFrete> builder)
    {
        builder.ToTable("MODALIDADEFRETE").HasKey(d => new { d.Id });
        
        builder.Property(d => d.Codigo).HasColumnName("CODIGO");

        builder.Property(d => d.CodigoSefaz).HasColumnName("CODIGOSEFAZ");

        builder.Property(d => d.Descricao).HasColumnName("DESCRICAO").HasColumnType("varchar");
    }
}
