/*
 * Maps the sales-order complement entity onto PEDICLICOMPLEMENTO, keyed by NumeroPedido, renaming
 * each property to its column. Two properties need converters. IndicadorPresenca is stored as the
 * digit text of its numeric value, and SimplesFaturamento, a nullable boolean, is stored as a
 * nullable decimal.
 */
using Enterprise.Models;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using System.Linq;

namespace Enterprise.ModelsConfiguration
{
    public class ComplementoPedidoVendaConfiguration : IEntityTypeConfiguration<ComplementoPedidoVenda>
    {
        public void Configure(EntityTypeBuilder<ComplementoPedidoVenda> builder)
        {
            builder.ToTable("PEDICLICOMPLEMENTO")
                    .HasKey(d => d.NumeroPedido);

            builder.Property(d => d.NumeroPedido).HasColumnName("NumPed");
            builder.Property(d => d.IdObra).HasColumnName("IdObra");
            builder.Property(d => d.AcrescimoFinanceiro).HasColumnName("AcrescimoFinanceiro");
            builder.Property(d => d.EnderecoFaturamento).HasColumnName("ENDERECOFAT");
            builder.Property(d => d.NumeroFaturamento).HasColumnName("NUMEROFAT");
            builder.Property(d => d.BairroFaturamento).HasColumnName("BAIRROFAT");
            builder.Property(d => d.CepFaturamento).HasColumnName("CEPFAT");
            builder.Property(d => d.CidadeFaturamento).HasColumnName("CIDADEFAT");
            builder.Property(d => d.EstadoFaturamento).HasColumnName("ESTADOFAT");
            builder.Property(d => d.Email).HasColumnName("email");
            builder.Property(d => d.Placa).HasColumnName("PLACA");
            builder.Property(d => d.NumeroComanda).HasColumnName("NumeroComanda");
            builder.Property(d => d.UsuarioAlterouSistemaManutencao).HasColumnName("USUARIOALTEROUSITMANUT");
            builder.Property(d => d.EstacaoAlterouSistemaManutencao).HasColumnName("ESTACAOALTEROUSITMANUT");
            builder.Property(d => d.ProgramaAlterouSistemaManutencao).HasColumnName("PROGRAMAALTEROUSITMANUT");
            builder.Property(d => d.DataAlterouSistemaManutencao).HasColumnName("DATAALTEROUSITMANUT");
            builder.Property(d => d.NumeroLista).HasColumnName("NUMEROLISTA");
            builder.Property(d => d.VendaEspecial).HasColumnName("VendaEspecial");
            builder.Property(d => d.SeparadorOid).HasColumnName("RSeparador");

            // Writing casts the enum to int and stores its text, for example 1 becomes "1"; the
            // one-character column fits only single-digit values. Reading maps an empty string to
            // NaoSeAplica. An all-digit string such as "3" is parsed and cast, even when no enum
            // member has that value. Anything else, such as "X", gives NaoSeAplica.
            builder.Property(d => d.IndicadorPresenca).HasColumnName("IndPres").HasMaxLength(1).IsUnicode(false).IsFixedLength()
                .HasConversion(to => ((int)to).ToString(),
                    from => string.IsNullOrEmpty(from) ? IndicadorPresenca.NaoSeAplica
                        : from.All(q => char.IsNumber(q)) ? (IndicadorPresenca)int.Parse(from)
                        : IndicadorPresenca.NaoSeAplica);

            // On write, true becomes 1, false becomes 0 and null stays null. On read, only exactly
            // 1 is true, so a stored 2 or 0.5 reads back as false.
            builder.Property(d => d.SimplesFaturamento).HasColumnName("simplesFaturamento")
                .HasConversion<decimal?>(to => to.HasValue ? to.Value ? 1 : 0 : null,
                               from => from.HasValue ? from.Value == 1 : null);
        }
    }
}
