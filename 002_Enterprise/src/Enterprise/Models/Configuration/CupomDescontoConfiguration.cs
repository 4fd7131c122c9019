/*
 * Maps the CupomDesconto coupon entity onto the CUPOMDESCONTO table and fixes the precision of its
 * money columns. Value converters translate the flags and the discount type to decimal columns on
 * every read and write. The coupon owns three child collections, and each child points back to it.
 */
using System;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Enterprise.Models.Configuration
{
    public class CupomDescontoConfiguration : IEntityTypeConfiguration<CupomDesconto>
    {
        public void Configure(EntityTypeBuilder<CupomDesconto> builder)
        {
            builder.ToTable("CUPOMDESCONTO").HasKey(p => p.Id);
            builder.Property(p => p.Id).HasColumnName("ID");
            builder.Property(p => p.Descricao).HasColumnName("Descricao");
            builder.Property(p => p.ValidadeInicial).HasColumnName("ValidadeInicial");
            builder.Property(p => p.ValidadeFinal).HasColumnName("ValidadeFinal");
            builder.Property(p => p.MaximoUtilizacao).HasColumnName("MaximoUtilizacao");
            builder.Property(p => p.ValorMinimoVenda).HasColumnName("ValorMinimoVenda").HasPrecision(15, 2);
            builder.Property(p => p.ClienteMais).HasColumnName("ClienteMais");

            builder.Property(p => p.ValorDesconto).HasColumnName("ValorDesconto").HasPrecision(15, 2);
            builder.Property(p => p.AtualizadoEm).HasColumnName("AtualizadoEm");
            builder.Property(p => p.OidUsuario).HasColumnName("OidUsuario");

            // Stores the type as a decimal and reads it back as an int, turning zero or negatives
            // into 0 both ways. For example, 2 is stored and read as 2, and -1 is stored as 0.
            builder.Property(p => p.TipoDesconto).HasColumnName("TipoDesconto").HasConversion(v => v > 0 ? Convert.ToDecimal(v) : Convert.ToDecimal(0), v => v > 0 ? Convert.ToInt32(v) : 0);
            // Stores true as 1 and false as 0. On read, only exactly 1 is true, so a stored 2
            // reads as false.
            builder.Property(p => p.Inativo).HasColumnName("Inativo").HasConversion(v => v ? 1m : 0m, v => v == 1m);
            builder.Property(p => p.Acumulativo).HasColumnName("Acumulativo").HasConversion(v => v ? 1m : 0m, v => v == 1m);
            builder.Property(p => p.AplicavelSobreProdutoEmOferta).HasColumnName("AplicaOferta").HasConversion(v => v ? 1m : 0m, v => v == 1m);
            
            builder.HasMany(d => d.FilaisCupom).WithOne(e => e.CupomDesconto);
            builder.HasMany(d => d.ProdutosCupom).WithOne(e => e.CupomDesconto);
            builder.HasMany(d => d.Controles).WithOne(e => e.CupomDesconto);
        }
    }
}
