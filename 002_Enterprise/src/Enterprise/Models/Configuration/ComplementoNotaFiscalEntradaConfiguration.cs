/*
 * Maps the ComplementoNotaFiscalEntrada entity onto the ComplementoNFEntra table, with NumeroOrdem
 * in numord as the primary key. Configure sets each property's column name and, where needed, its
 * store type, length, database default or value conversion. Enum-typed values are stored as
 * numbers by casting them through int.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Enterprise.Models.Configuration
{
    public class ComplementoNotaFiscalEntradaConfiguration : IEntityTypeConfiguration<ComplementoNotaFiscalEntrada>
    {
        public void Configure(EntityTypeBuilder<ComplementoNotaFiscalEntrada> builder)
        {
            builder.ToTable("ComplementoNFEntra")
                .HasKey(n => n.NumeroOrdem);

            builder.Property(n => n.NumeroOrdem)
                .HasColumnName("numord");
            builder.Property(n => n.SaidaAutomatica)
                .HasColumnName("SaidaAutomatica");
            builder.Property(n => n.ConferenciaFinalizada)
                .HasColumnName("ConferenciaFinalizada");
            builder.Property(n => n.DataHoraConfirmacaoNotaCustoMedio)
                .HasColumnName("DATAHORA_CUSTO");
            builder.Property(n => n.ChaveDeAcessoNFe)
                .HasColumnName("CHAVEDEACESSONFE")
                .HasColumnType("varchar");
            builder.Property(n => n.SaidaCrossDocking)
                .HasColumnName("SaidaCrossDocking");
            builder.Property(n => n.AtualizaLocalFisico)
                .HasColumnName("AtualizaLocalFisico")
                .HasDefaultValue(0);
            // The value is written to the column as an int, and the int read back is cast to
            // ConferenciaFinalizada.
            builder.Property(n => n.ConferenciaFinalizada)
                .HasColumnName("CONFERENCIAFINALIZADA")
                .HasConversion(to => (int)to, from => (ConferenciaFinalizada)from);
            // The column holds a decimal, so the conversion goes through int in both directions. A
            // stored 2.0 reads back as (FlagCriacaoNotaFiscal)2, and a value such as 2.7 becomes 2
            // because the cast truncates.
            builder.Property(n => n.FlagCriacao)
                .HasColumnName("FLAGCRIACAO")
                .HasConversion(to => (decimal)(int)to, from => (FlagCriacaoNotaFiscal)(int)from);
            builder.Property(n => n.SituacaoNFe)
                .HasColumnName("SituacaoNFe")
                .HasMaxLength(2)
                .IsUnicode(false)
                .HasDefaultValue(" ")
                .IsFixedLength();
            // A null value stays null in both directions. Otherwise the enum is written as a
            // decimal, and a stored 1 reads back as (FinalidadeNFe)1.
            builder.Property(n => n.FinalidadeNFe)
                .HasColumnName("FinNFe")
                .HasConversion<decimal?>(
                    to => (decimal?)(to.HasValue ? (decimal?)(int?)to : null),
                    from => from.HasValue ? (FinalidadeNFe?)(int)from : null);

            builder.Property(n => n.FlagPisCofins)
                .HasColumnName("FlagPisCofins")
                .HasColumnType("numeric(1, 0)")
                .HasDefaultValue((byte)0);
            builder.Property(n => n.DeclaracaoImportacao)
                .HasColumnName("DI")
                .HasMaxLength(12)
                .IsUnicode(false)
                .HasDefaultValue(" ")
                .IsFixedLength();
            builder.Property(n => n.TipoNotaFiscalCredito)
                .HasColumnName("tpNFCredito")
                .HasMaxLength(2)
                .IsUnicode(false);
            builder.Property(n => n.ValorFornecido)
                .HasColumnName("ValorFornecido");
            // The property has a database default, so EF Core leaves it out of the INSERT when it
            // holds the byte default of 0. The row then gets 1, and a 0 set on purpose is also
            // stored as 1.
            builder.Property(n => n.FlagEmissao)
                .HasColumnName("FlagEmit")
                .HasColumnType("numeric(1, 0)")
                .HasDefaultValue((byte)1)
                .ValueGeneratedOnAdd();
        }
    }
}
