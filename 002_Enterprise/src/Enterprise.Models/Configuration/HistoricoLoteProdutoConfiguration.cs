/*
 * Maps HistoricoLoteProduto to the HistoricoLote table with Id as its single key, storing product
 * code, internal lot and history text as varchar.
 */
namespace Enterprise.Models.Configuration;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

public class HistoricoLoteProdutoConfiguration : IEntityTypeConfiguration<HistoricoLoteProduto>
{
    public void Configure(EntityTypeBuilder<HistoricoLoteProduto> builder)
    {
        builder.ToTable("HistoricoLote").HasKey(d => d.Id);
        builder.Property(d => d.CodigoProduto).HasColumnName("CodPro").HasColumnType("varchar");
        builder.Property(d => d.LoteInterno).HasColumnName("LoteInterno").HasColumnType("varchar");
        builder.Property(d => d.Historico).HasColumnName("Historico").HasColumnType("varchar");
        // The property and column names differ here, because UsuarioOid is stored in the column
        // Usuario.
        builder.Property(d => d.UsuarioOid).HasColumnName("Usuario");
        builder.Property(d => d.Data).HasColumnName("Data");
    }
}
