/*
 * Maps PlataformaECommerce to the PLATAFORMA_ECOMMERCE table, naming each column and converting
 * flag and option properties to numeric columns. Three flags use a decimal? converter and three
 * option values use a decimal converter. EF Core runs these lambdas on every save and every load
 * of the entity.
 */
using Microsoft.EntityFrameworkCore;
using System;
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Enterprise.Models.Configuration
{
    public class PlataformaECommerceConfiguration : IEntityTypeConfiguration<PlataformaECommerce>
    {
        public void Configure(EntityTypeBuilder<PlataformaECommerce> builder)
        {
            builder.ToTable("PLATAFORMA_ECOMMERCE");

            builder.Property(c => c.ChaveReferenciaProduto).HasColumnType("varchar").HasColumnName("CHAVEREFERENCIAPRODUTO");
            builder.Property(c => c.FormaPagarAVistaOid).HasColumnName("RFORMAPAGARVISTA");
            builder.Property(c => c.FormaPagarAPrazoOid).HasColumnName("RFORMAPAGARPRAZO");
            builder.Property(c => c.TpoOid).HasColumnName("RTPO");
            builder.Property(c => c.FilialOid).HasColumnName("RFILIAL");
            builder.Property(c => c.CodigoVendedor).HasColumnType("varchar").HasColumnName("CODVEND");
            builder.Property(c => c.ClassificacaoClienteOid).HasColumnName("RCLASSIFICACAOCLIENTE");
            builder.Property(c => c.SegmentoClienteOid).HasColumnName("RSEGMENTOCLIENTE");
            builder.Property(c => c.AreaVendaOid).HasColumnName("RAREADEVENDA");
            builder.Property(c => c.FilialRetiradaOid).HasColumnName("RFILIALRETIRADA");
            builder.Property(c => c.FilialTransferenciaOid).HasColumnName("RFILIALTRANSFERENCIA");

            // On write, true is stored as 1, and both false and null are stored as 0, so this
            // mapping never writes null. On read, null or 0 becomes false and any other number
            // becomes true, so a stored 2 reads back as true.
            builder.Property(d => d.IntegraProdutos)
                .HasColumnName("INTEGRAPRODUTOS")
                .HasConversion<decimal?>
                (
                    writeValue => writeValue == true ? 1 : 0,
                    readValue => (readValue ?? 0) != 0
                );

            builder.Property(d => d.CancelaPedidos)
                .HasColumnName("CANCELAPEDIDOS")
                .HasConversion<decimal?>
                (
                    writeValue => writeValue == true ? 1 : 0,
                    readValue => (readValue ?? 0) != 0
                );

            // Desativado uses the same flag conversion, so a row whose DESATIVADO is null loads
            // with Desativado false.
            builder.Property(d => d.Desativado)
                .HasColumnName("DESATIVADO")
                .HasConversion<decimal?>
                (
                    writeValue => writeValue == true ? 1 : 0,
                    readValue => (readValue ?? 0) != 0
                );

            // Only values above zero are written unchanged; zero and negatives such as -3 are
            // stored as 0. On read, Convert.ToInt32 rounds to the nearest integer with ties to
            // even, so 1.6 becomes 2 and 2.5 becomes 2. Any stored value not above zero reads as
            // 0.
            builder.Property(d => d.RegraAtualizacaoPreco)
                .HasColumnName("REGRAATUALIZACAOPRECO")
                .HasConversion
                (
                    writeValue => writeValue > 0 ? Convert.ToDecimal(writeValue) : 0,
                    readValue => readValue > 0 ? Convert.ToInt32(readValue) : 0
                );

            builder.Property(d => d.OpcaoConfirmacaoEntrega)
                .HasColumnName("OPCAOCONFIRMACAOENTREGA")
                .HasConversion
                (
                    writeValue => writeValue > 0 ? Convert.ToDecimal(writeValue) : 0,
                    readValue => readValue > 0 ? Convert.ToInt32(readValue) : 0
                );

            // TipoFaturamento uses the same conversion, so a negative value is saved as 0 and
            // reads back as 0.
            builder.Property(d => d.TipoFaturamento)
                .HasColumnName("TIPOFATURAMENTO")
                .HasConversion
                (
                    writeValue => writeValue > 0 ? Convert.ToDecimal(writeValue) : 0,
                    readValue => readValue > 0 ? Convert.ToInt32(readValue) : 0
                );
        }
    }
}
