/*
 * Maps HistoricoBoletoEmail to the table of the same name, binding each property to an upper-case
 * column.
 */
namespace Enterprise.Models.Configuration;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

public class HistoricoBoletoEmailConfiguration : IEntityTypeConfiguration<HistoricoBoletoEmail>
{
    public void Configure(EntityTypeBuilder<HistoricoBoletoEmail> builder)
    {
        // There is no single id column, because the key spans all four mapped properties,
        // including the varchar history text.
        builder.ToTable("HistoricoBoletoEmail").HasKey(d => new { d.IdControleBoletoEmail, d.OidUsuario, d.DataAtualizacao, d.Historico });
        builder.Property(d => d.IdControleBoletoEmail).HasColumnName("RIDCONTROLEBOLETOEMAIL");
        builder.Property(d => d.OidUsuario).HasColumnName("RUSUARIO");
        builder.Property(d => d.DataAtualizacao).HasColumnName("ATUALIZADOEM");
        builder.Property(d => d.Historico).HasColumnName("HISTORICO").HasColumnType("varchar");
    }
}
