/*
 * Maps TipoFreteProduto onto TIPOFRETE_PRODUTO, keyed by ID, pairing a product code with a freight
 * type id held in IDTIPOFRETE.
 */
using Microsoft.EntityFrameworkCore;

namespace Enterprise.Models.Configuration;

public class TipoFreteProdutoConfiguration : IEntityTypeConfiguration<TipoFreteProduto>
{
    public void Configure(Microsoft.EntityFrameworkCore.Metadata.Builders.EntityTypeBuilder<TipoFreteProduto> builder)
    {
        builder.ToTable("TIPOFRETE_PRODUTO").HasKey(f => f.ID);

        builder.Property(f => f.ID)
           .HasColumnName("ID");

        builder.Property(f => f.CodigoProduto)
           .HasColumnName("CODIGOPRODUTO");

        builder.Property(f => f.IDTipoDeFrete)
           .HasColumnName("IDTIPOFRETE");
    }
}
