/*
 * Maps HistoricoPedido to HISTORICOPEDIDO, keyed by Oid, with each property bound to an
 * abbreviated upper-case column.
 */
namespace Enterprise.Models.Configuration;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

public class HistoricoPedidoConfiguration : IEntityTypeConfiguration<HistoricoPedido>
{
    public void Configure(EntityTypeBuilder<HistoricoPedido> builder)
    {
        builder.ToTable("HISTORICOPEDIDO").HasKey(a => a.Oid);
        builder.Property(a => a.Oid).HasColumnName("OID");
        builder.Property(a => a.Data).HasColumnName("DATA");
        // Codes and text are forced to varchar, while Data, NumeroPedido, OidUsuario and
        // SituacaoConferencia keep the column type that EF Core infers from each property's CLR
        // type.
        builder.Property(a => a.CodigoFilial).HasColumnName("FILIAL").HasColumnType("varchar");
        builder.Property(a => a.NumeroPedido).HasColumnName("NUMPED");
        builder.Property(a => a.OidUsuario).HasColumnName("USUARIO");
        builder.Property(a => a.CodigoSenhaLiberacao).HasColumnName("CODSEN").HasColumnType("varchar");
        builder.Property(a => a.SituacaoVenda).HasColumnName("SITVEN").HasColumnType("varchar");
        // SituacaoVenda is stored as varchar but SituacaoConferencia has no explicit type, so the
        // two status columns need not share a type.
        builder.Property(a => a.SituacaoConferencia).HasColumnName("SITCONF");
        builder.Property(a => a.TipoLiberacao).HasColumnName("TIPOLIB").HasColumnType("varchar");
        builder.Property(a => a.CodigoVendedor).HasColumnName("CODVEND").HasColumnType("varchar");
        builder.Property(a => a.Historico).HasColumnName("HISTORICO").HasColumnType("varchar");
    }
}
