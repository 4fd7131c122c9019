/*
 * Maps LocalFisico onto the TabLocaCad table, keyed by its text Codigo, and stores its flags
 * through value converters: most are integer columns and one is a character column.
 */
using System;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Enterprise.Models.Configuration
{
    public class LocalFisicoConfiguration : IEntityTypeConfiguration<LocalFisico>
    {
        public void Configure(EntityTypeBuilder<LocalFisico> builder)
        {

            // The key is the varchar Codigo, so lookups and uniqueness depend on the exact text
            // stored.
            builder.ToTable("TabLocaCad").HasKey(d => d.Codigo);

            builder.Property(d => d.Codigo).HasColumnName("codigo").HasColumnType("varchar");
            builder.Property(d => d.Classe).HasColumnName("clasloc").HasColumnType("varchar");
            builder.Property(d => d.Descricao).HasColumnName("descr").HasColumnType("varchar");
            builder.Property(d => d.Analitico).HasColumnName("anal")
                .HasConversion(
                    to => to == true ? 1 : 0,
                    from => from != 0);
            builder.Property(d => d.CodigoFilialDeposito).HasColumnName("filialdeposito");
            builder.Property(d => d.BloqueiaRetirada).HasColumnName("bloqueiaretirada")
                .HasConversion(
                    to => to == true ? 1 : 0,
                    from => from != 0);
            // Unlike the flags above, restrito reads back as true only when the column holds
            // exactly 1. A stored 2 reads as false here, while anal or bloqueiaretirada would read
            // 2 as true.
            builder.Property(d => d.Restrito).HasColumnName("restrito")
              .HasConversion(
                  to => to == true ? 1 : 0,
                  from => from == 1);
            // Reserva is stored as a character flag, S for true and N otherwise. The value is
            // uppercased before it is compared, so s also reads as true, and any other text reads
            // as false.
            builder.Property(d => d.Reserva).HasColumnName("reserva")
                .HasColumnType("varchar")
                .HasConversion(
                to => to == true ? "S" : "N",
                from => from.ToUpper().Equals("S"));
        }
    }
}
