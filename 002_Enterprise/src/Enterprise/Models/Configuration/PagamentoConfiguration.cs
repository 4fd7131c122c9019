/*
 * Maps Pagamento to the Pagamento table for EF Core, keyed by Oid, and binds its reference ids and
 * value to named columns.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Enterprise.Models.Configuration;

public class PagamentoConfiguration : IEntityTypeConfiguration<Pagamento>
{
    public void Configure(EntityTypeBuilder<Pagamento> builder)
    {
        builder.ToTable("Pagamento").HasKey(c => c.Oid);
        builder.Property(d => d.Oid).HasColumnName("Oid");
        // These Oid properties are mapped only as scalar columns; no relationship is configured
        // for them, so loading the rows they refer to takes separate queries.
        builder.Property(d => d.SituacaoOid).HasColumnName("rSituacao");
        builder.Property(d => d.MoedaOid).HasColumnName("rMoeda");
        builder.Property(d => d.TipoOid).HasColumnName("rTipo");
        builder.Property(d => d.AcaoFinanceiraOid).HasColumnName("rAcaoFinanceira");
        builder.Property(d => d.DocumentoDeOrigemOid).HasColumnName("RDOCDEORIGEM");
        builder.Property(d => d.Valor).HasColumnName("Valor");
    }
}
