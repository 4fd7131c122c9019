/*
 * Maps the ProcessamentoNeoCredit entity to the PROCESSAMENTONEOCREDIT table for EF Core. It sets
 * a generated Id key and gives each property an explicit uppercase column name. Text columns are
 * typed varchar and money columns get (18,2) precision. Two integer counts are stored through
 * decimal converters, and the entity owns a one-to-many collection of Historicos.
 */
using System;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Enterprise.Models.Configuration
{
    public class ProcessamentoNeoCreditConfiguration : IEntityTypeConfiguration<ProcessamentoNeoCredit>
    {
        public void Configure(EntityTypeBuilder<ProcessamentoNeoCredit> builder)
        {
            // The anonymous type has a single member, so the key is just Id and not a composite
            // key.
            builder.ToTable(name: "PROCESSAMENTONEOCREDIT")
                .HasKey(d => new { d.Id });

            // Marks Id as generated when a row is added, so new entities don't need an Id before
            // saving.
            builder.Property(d => d.Id)
                .ValueGeneratedOnAdd();

            builder.Property(n => n.OidStatus).HasColumnName(name: "OIDSTATUS");
            builder.Property(n => n.NumeroPedido).HasColumnName(name: "NUMEROPEDIDO");
            builder.Property(n => n.OidCliente).HasColumnName(name: "OIDCLIENTE");
            builder.Property(n => n.CodigoFilial).HasColumnName(name: "FILIAL").HasColumnType("varchar");
            builder.Property(n => n.CodigoVendedor).HasColumnName(name: "CODVEND").HasColumnType("varchar");
            builder.Property(n => n.Documento).HasColumnName(name: "DOCUMENTO").HasColumnType("varchar");
            builder.Property(n => n.DataPrimeiraCompra).HasColumnName(name: "DATAPRIMEIRACOMPRA");
            builder.Property(n => n.DataUltimaCompra).HasColumnName(name: "DATAULTIMACOMPRA");
            // Precision (18,2) allows 16 digits before the decimal point and 2 after it, and the
            // same setting is used for every money column below.
            builder.Property(n => n.ValorMedioCompra).HasColumnName(name: "VALORMEDIOCOMPRA").HasPrecision(18, 2);
            builder.Property(n => n.ValorCompraPrazo).HasColumnName(name: "VALORCOMPRAPRAZO").HasPrecision(18, 2);
            builder.Property(n => n.ValorLimiteCredito).HasColumnName(name: "VALORLIMITECREDITO").HasPrecision(18, 2);
            builder.Property(n => n.ValorSaldo).HasColumnName(name: "VALORSALDO").HasPrecision(18, 2);
            builder.Property(n => n.ValorVencer).HasColumnName(name: "VALORAVENCER").HasPrecision(18, 2);
            builder.Property(n => n.ValorTotalPedido).HasColumnName(name: "VALORTOTALPEDIDO").HasPrecision(18, 2);
            // Precision (5,0) holds whole numbers only, up to 99999.
            builder.Property(n => n.MediaAtraso).HasColumnName(name: "MEDIAATRASO").HasPrecision(5, 0);
            builder.Property(n => n.Renda).HasColumnName(name: "RENDA").HasPrecision(18, 2);
            builder.Property(n => n.Profissao).HasColumnName(name: "PROFISSAO");
            builder.Property(n => n.DataAdmissao).HasColumnName(name: "DATAADMISSAO");
            builder.Property(n => n.ReferenciaBancaria).HasColumnName(name: "REFERENCIABANCARIA").HasColumnType("varchar");
            builder.Property(n => n.ReferenciaComercial).HasColumnName(name: "REFERENCIACOMERCIAL").HasColumnType("varchar");
            builder.Property(n => n.Grupo).HasColumnName(name: "GRUPO").HasColumnType("varchar");
            builder.Property(n => n.StatusNeocredit).HasColumnName(name: "STATUSNEOCREDIT").HasColumnType("varchar");
            builder.Property(n => n.CriadoEm).HasColumnName(name: "CRIADOEM");
            builder.Property(n => n.AtualizadoEm).HasColumnName(name: "ATUALIZADOEM");


            // When writing, a positive count is stored as a decimal, and zero or a negative value
            // is written as 0. When reading, Convert.ToInt32 rounds to the nearest even number, so
            // 2.5 reads as 2 and 3.7 reads as 4. A value above int.MaxValue throws on read.
            builder.Property(d => d.PagamentoAtrasado)
                .HasConversion(
                v => v > 0 ? Convert.ToDecimal(v) : decimal.Zero,
                v => v > 0 ? Convert.ToInt32(v) : 0
            )
            .HasColumnName(name: "PAGAMENTOATRASADO");
            // Uses the same converter as PagamentoAtrasado, so a count of -3 is saved as 0 and
            // can't be read back as negative.
            builder.Property(d => d.ComprasAPrazo)
                .HasConversion(
                v => v > 0 ? Convert.ToDecimal(v) : decimal.Zero,
                v => v > 0 ? Convert.ToInt32(v) : 0
            )
            .HasColumnName(name: "COMPRASAPRAZO");
            // No foreign key is named here, so EF Core infers the historico's key column by
            // convention.
            builder.HasMany(d => d.Historicos)
                .WithOne(e => e.ProcessamentoNeoCredit);

        }
    }
}
