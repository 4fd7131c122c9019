/*
 * Maps OrdemProducao to the ORDEMPRODUCAO table for EF Core, naming three of its columns
 * explicitly.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Enterprise.Models.Configuration;

public class OrdemProducaoConfiguration : IEntityTypeConfiguration<OrdemProducao>
{
    public void Configure(EntityTypeBuilder<OrdemProducao> builder)
    {
        // Id is the key but gets no explicit column name, so EF Core maps it by convention to a
        // column named after the property.
        builder.ToTable("ORDEMPRODUCAO").HasKey(x => x.Id);
        builder.Property(x => x.OidSituacao).HasColumnName("OIDSITUACAO");
        builder.Property(x => x.NumeroPedido).HasColumnName("NUMPED");
        builder.Property(c => c.CodigoProduto).HasColumnName("codpro").HasColumnType("varchar");
    }
}
