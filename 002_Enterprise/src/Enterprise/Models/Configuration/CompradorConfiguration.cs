/*
 * Maps Comprador onto the COMPRADCAD table keyed by Codigo. Converters store a boolean flag and an
 * integer day count in decimal columns.
 */
using System;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Enterprise.Models.Configuration
{
    public class CompradorConfiguration : IEntityTypeConfiguration<Comprador>
    {
        public void Configure(EntityTypeBuilder<Comprador> builder)
        {
            builder.ToTable("COMPRADCAD")
                .HasKey(d => d.Codigo);
            builder.Property(d => d.Codigo).HasColumnName("CODCOMP");
            builder.Property(d => d.Nome).HasColumnName("NOME").HasColumnType("varchar");
            builder.Property(d => d.Senha).HasColumnName("SENHA");
            // Both approval limits keep two decimal places and up to 13 integer digits.
            builder.Property(d => d.ValorPedidoSemAprovacao).HasColumnName("VALORPEDIDOSEMAPROVACAO").HasPrecision(15, 2);
            builder.Property(d => d.ValorMensalSemAprovacao).HasColumnName("VALORMENSALSEMAPROVACAO").HasPrecision(15, 2);
            // This conversion is non-nullable: true is stored as 1, and any nonzero column value
            // reads back as true.
            builder.Property(d => d.PermiteEstoqueMinimo).HasColumnName("PERMITEESTMINIMO")
                .HasConversion(
                v => v ? 1m : 0m,
                v => v != 0m
              );
            // Negative values are clamped to 0 in both directions, so -5 days is saved as 0. On
            // read, Convert.ToInt32 rounds a fraction to the nearest even number, so 2.5 becomes
            // 2. A value outside the int range throws.
            builder.Property(d => d.DiasEstoqueSemAprovacao).HasColumnName("DIASESTOQUESEMAPROVACAO")
             .HasConversion(
              v => Convert.ToDecimal(v > 0 ? v : 0),
              v => Convert.ToInt32(v > 0 ? v : 0)
              );
        }
    }
}
