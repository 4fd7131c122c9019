/*
 * Maps HistoricoOrdemProducao to ORDEMPRODUCAO_HISTORICO, where each row refers to a production
 * order through IDOP and records its situation, user, date and text.
 */
namespace Enterprise.Models.Configuration;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

public class HistoricoOrdemProducaoConfiguration : IEntityTypeConfiguration<HistoricoOrdemProducao>
{
    public void Configure(EntityTypeBuilder<HistoricoOrdemProducao> builder)
    {
        // Id has no HasColumnName call, so EF Core names its column by convention after the
        // property, Id.
        builder.ToTable("ORDEMPRODUCAO_HISTORICO").HasKey(x => x.Id);
        builder.Property(x => x.IdOrdemProducao).HasColumnName("IDOP");
        builder.Property(x => x.OidSituacao).HasColumnName("OIDSITUACAO");
        builder.Property(x => x.Historico).HasColumnName("HISTORICO").HasColumnType("varchar");
        builder.Property(x => x.CodigoSenha).HasColumnName("CODSENHA").HasColumnType("varchar");
        builder.Property(x => x.Data).HasColumnName("DATA");
        builder.Property(x => x.OidUsuario).HasColumnName("OIDUSUARIO");
    }
}
