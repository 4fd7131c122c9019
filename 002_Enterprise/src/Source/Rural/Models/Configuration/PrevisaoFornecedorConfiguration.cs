/*
 * Maps PrevisaoFornecedor onto the PREVFORCAD table and gives its properties abbreviated column
 * names. It converts three values between their model types and the stored column types, and links
 * each row to a PrevisaoFluxo through OidPrevisaoFluxo.
 */
using Enterprise.Models;
using Enterprise.Models.Configuration;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using System;

namespace Enterprise.Models.Configuration
{
    public class PrevisaoFornecedorConfiguration : IEntityTypeConfiguration<PrevisaoFornecedor>
    {
        public void Configure(EntityTypeBuilder<PrevisaoFornecedor> builder)
        {
            builder.ToTable("PREVFORCAD");
            builder.HasKey(d => d.Item);
            builder.Property(d => d.NumeroPedido).HasColumnName("NumPed");
            builder.Property(d => d.DataPrevisao).HasColumnName("DtPrev");
            builder.Property(d => d.CodigoFilial).HasColumnName("FILIAL").HasColumnType("varchar");
            builder.Property(d => d.TPO).HasColumnName("TPO");
            builder.Property(d => d.NumeroOrdem).HasColumnName("NumOrd");
            builder.Property(d => d.OidPrevisaoFluxo).HasColumnName("OidPrevFluxo");
            // Item is the key, and the database never generates it, so each new row needs its Item
            // set before saving.
            builder.Property(d => d.Item).ValueGeneratedNever();
            // TipoParcela is stored as text: 3 is written as "3" and read back with
            // Convert.ToInt32, so a non-numeric value in the column throws when the row is loaded.
            builder.Property(d => d.TipoParcela).HasColumnName("TipoPar")
                .HasConversion(v => v.ToString(), v => Convert.ToInt32(v));
            // Zero and negative counts are written as 0, so -2 becomes 0m and 4 becomes 4m; on
            // reading, the decimal is rounded to an int.
            builder.Property(d => d.NumeroParcela).HasColumnName("NumParc")
                .HasConversion(v => v > 0 ? Convert.ToDecimal(v) : Convert.ToDecimal(0), v => Convert.ToInt32(v));
            // Forecast values at or below zero are saved as 0 in a double column, so -10.5 is
            // stored as 0; reading converts the double back to decimal.
            builder.Property(d => d.ValorPrevisao).HasColumnName("ValPrev")
                .HasConversion(v => v > 0 ? Convert.ToDouble(v) : Convert.ToDouble(0), v => Convert.ToDecimal(v));
                
            //Relacionamentos
            builder.HasOne(d => d.PrevisaoFluxo).WithMany().HasForeignKey(d => d.OidPrevisaoFluxo);
        }
    }
}
