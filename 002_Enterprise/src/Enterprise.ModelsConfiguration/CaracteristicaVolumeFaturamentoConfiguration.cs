/*
 * Maps the CarVoluFat table to a keyless EF Core entity, setting each column's name and, for the
 * text and decimal columns, its SQL type.
 */
using Enterprise.Models;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Enterprise.ModelsConfiguration
{
    public class CaracteristicaVolumeFaturamentoConfiguration : IEntityTypeConfiguration<CaracteristicaVolumeFaturamento>
    {
        public void Configure(EntityTypeBuilder<CaracteristicaVolumeFaturamento> builder)
        {
            // Keyless, so EF can read these rows but won't track them; inserts, updates and
            // deletes through SaveChanges aren't possible for this type.
            builder.ToTable("CarVoluFat").HasNoKey();
            builder.Property(p => p.Especie).HasColumnName("especie").HasMaxLength(80).IsUnicode(false);
            builder.Property(p => p.Item).HasColumnName("ITEM");
            // Marca and Numero are fixed-length, non-Unicode char(12), so shorter values come back
            // padded with spaces.
            builder.Property(p => p.Marca).HasColumnName("marca").HasMaxLength(12).IsFixedLength().IsUnicode(false);
            builder.Property(p => p.Numero).HasColumnName("numero").HasMaxLength(12).IsFixedLength().IsUnicode(false);
            builder.Property(p => p.NumeroOrdem).HasColumnName("numord");
            // decimal(10, 3) holds up to 7 digits before the point and 3 after, for example
            // 1234567.891.
            builder.Property(p => p.PesoBruto).HasColumnName("pesobruto").HasColumnType("decimal(10, 3)");
            builder.Property(p => p.PesoLiquido).HasColumnName("pesoliqu").HasColumnType("decimal(10, 3)");
            builder.Property(p => p.Quantidade).HasColumnName("quantid").HasColumnType("decimal(15, 3)");
        }
    }
}
