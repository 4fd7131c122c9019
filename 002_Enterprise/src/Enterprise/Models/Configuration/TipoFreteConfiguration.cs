/*
 * Maps TipoFrete onto the TIPOFRETE table with ID as primary key and every property bound to an
 * explicit upper-case column; no conversions or column types are set.
 */
using Microsoft.EntityFrameworkCore;

namespace Enterprise.Models.Configuration;

public class TipoFreteConfiguration : IEntityTypeConfiguration<TipoFrete>
{
    public void Configure(Microsoft.EntityFrameworkCore.Metadata.Builders.EntityTypeBuilder<TipoFrete> builder)
    {
        builder.ToTable("TIPOFRETE").HasKey(f => f.ID);

        builder.Property(f => f.ID)
           .HasColumnName("ID");

        builder.Property(f => f.Descricao)
           .HasColumnName("DESCRICAO");

        builder.Property(f => f.PrazoEntregaEmHoras)
           .HasColumnName("PRAZOENTREGAEMHORAS");

        builder.Property(f => f.HorarioCorte)
           .HasColumnName("HORARIOCORTE");

        builder.Property(f => f.Inativo)
           .HasColumnName("INATIVO");

        builder.Property(f => f.AtualizadoEm)
           .HasColumnName("ATUALIZADOEM");

        // RUsuario is mapped as a plain scalar column; no relationship is declared for it here.
        builder.Property(f => f.RUsuario)
           .HasColumnName("RUSUARIO");
    }
}
