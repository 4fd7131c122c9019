/*
 * Maps the RascunhoFornecedorColeta entity for Entity Framework Core to a table of the same name,
 * keyed by Oid, with each property bound to an uppercase column name.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Enterprise.Models.Configuration;

public class RascunhoFornecedorColetaConfiguration : IEntityTypeConfiguration<RascunhoFornecedorColeta>
{
    public void Configure(EntityTypeBuilder<RascunhoFornecedorColeta> builder)
    {
        builder.ToTable("RascunhoFornecedorColeta").HasKey(c => c.Oid);
        builder.Property(c => c.Oid).HasColumnName("OID");
        builder.Property(c => c.FornecedorOid).HasColumnName("RFORNECEDOR");
        builder.Property(c => c.DetalheColetaOid).HasColumnName("RDETALHECOLETA");
        // Precision 15 with scale 3 allows twelve integer digits and three decimals, for example
        // 123456789012.345.
        builder.Property(c => c.Quantidade).HasColumnName("QUANTIDADE").HasPrecision(15, 3);
        builder.Property(c => c.PrecoUnitario).HasColumnName("PRECOUNITARIO");
        builder.Property(c => c.PrazoEntregaEmDias).HasColumnName("PRAZOENTREGAEMDIAS");
    }
}
