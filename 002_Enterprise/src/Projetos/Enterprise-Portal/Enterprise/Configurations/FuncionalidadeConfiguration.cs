/*
 * Maps features to table Funcionalidade in schema web, keyed by Codigo, and ties each feature to
 * its module.
 */
using Enterprise.Models;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Enterprise.Models.Configuration;
public class FuncionalidadeConfiguration : IEntityTypeConfiguration<Funcionalidade>
{
    public void Configure(EntityTypeBuilder<Funcionalidade> builder)
    {
        builder.ToTable("Funcionalidade", "web")
        .HasKey(a => a.Codigo);

        builder.Property(a => a.Codigo)
        .HasColumnName("Codigo");

        builder.Property(a => a.Descricao)
        .HasColumnName("Descricao");

        builder.Property(a => a.Sigla)
        .HasColumnName("Sigla");

        builder.Property(a => a.CodigoModulo)
        .HasColumnName("CodigoModulo");

        // One module has many features: CodigoModulo is the foreign key and Modulo.Funcionalidades
        // the inverse collection EF keeps in step.
        builder.HasOne(n => n.Modulo)
        .WithMany(i => i.Funcionalidades)
        .HasForeignKey(n => n.CodigoModulo);
    }
}
