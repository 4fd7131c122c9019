/*
 * Maps the boleto liquidation control entity to table dbo.ControleLiquidacaoBoletoTecnoSpeed.
 * Configure sets the key, the required and length-limited columns, the money precision and a
 * uniqueness rule. The history configuration below points its foreign key at this Id.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Enterprise.Models.Configuration
{
    public class ControleLiquidacaoBoletoTecnoSpeedConfiguration : IEntityTypeConfiguration<ControleLiquidacaoBoletoTecnoSpeed>
    {
        public void Configure(EntityTypeBuilder<ControleLiquidacaoBoletoTecnoSpeed> builder)
        {
            builder.ToTable("ControleLiquidacaoBoletoTecnoSpeed", "dbo")
                .HasKey(e => e.Id);

            builder.Property(e => e.Id)
                .ValueGeneratedOnAdd();

            // This column is nullable, so rows can be saved without an OidAcompanhamentoBoleto.
            builder.Property(e => e.OidAcompanhamentoBoleto)
                .IsRequired(false);

            builder.Property(e => e.IdIntegracao)
                .IsRequired()
                .HasMaxLength(50);

            builder.Property(e => e.Data)
                .IsRequired();

            builder.Property(e => e.Status)
                .IsRequired()
                .HasMaxLength(20);

            builder.Property(e => e.DataStatus)
                .IsRequired();

            builder.Property(e => e.Cliente)
                .IsRequired()
                .HasMaxLength(50);

            // Precision 15 with scale 2 leaves 13 digits before the decimal point, so the largest
            // value that fits is 9999999999999.99.
            builder.Property(e => e.ValorBoleto)
                .IsRequired()
                .HasPrecision(15, 2);

            builder.Property(e => e.JSON)
                .IsRequired();            

            builder.Property(e => e.CodigoBanco)
                .IsRequired();

            builder.Property(e => e.Observacao);

            // Because of the unique index, the database rejects an insert whose IdIntegracao is
            // already stored. Callers must look up an existing row before adding a new one.
            builder.HasIndex(e => e.IdIntegracao)
                .IsUnique();
        }
    }
}
