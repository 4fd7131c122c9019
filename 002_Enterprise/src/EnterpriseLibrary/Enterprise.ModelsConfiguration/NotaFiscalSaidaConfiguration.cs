/*
 * Maps the NotaFiscalSaida entity onto the NFSaidaCad table for Entity Framework Core, giving each
 * property its column name and, where set, its SQL type, length, default or value conversion. EF
 * Core calls Configure while building the model once this configuration is applied, and each call
 * only records metadata. Several yes/no properties live in numeric columns and are converted to
 * and from bool here, with two different null and nonzero rules. The closing block ties navigation
 * properties to the foreign key columns mapped above.
 */
using Enterprise.Models;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Enterprise.ModelsConfiguration
{
    public class NotaFiscalSaidaConfiguration : IEntityTypeConfiguration<NotaFiscalSaida>
    {
        public void Configure(EntityTypeBuilder<NotaFiscalSaida> builder)
        {
            // NumeroOrdem is the only key, and the ComplementoNotaFiscalSaida and
            // NotaEletronicaXml relationships below reuse it as their foreign key.
            builder.ToTable("NFSaidaCad")
                .HasKey(n => n.NumeroOrdem);

            builder.Property(n => n.NumeroOrdem)
                .HasColumnName("numord");

            builder.Property(n => n.NumeroNota)
                .HasColumnName("numnota")
                .HasColumnType("varchar");

            builder.Property(n => n.Serie)
                .HasColumnName("serie")
                .HasColumnType("varchar");

            builder.Property(n => n.NumeroPedido)
                .HasColumnName("numped");

            // nordven is also the foreign key for VendaRegistradaCaixa below.
            builder.Property(n => n.NumeroOrdemVenda)
           .HasColumnName("nordven");

            builder.Property(n => n.CodigoCliente)
                .HasColumnName("codclie");

            builder.Property(n => n.DataEmissao)
                .HasColumnName("dtemis")
                .HasColumnType("datetime");

            builder.Property(n => n.CodigoFilial)
                .HasColumnName("FILIAL")
                .HasColumnType("varchar");

            builder.Property(n => n.DataCancelamento)
                .HasColumnName("dtcancel")
                .HasColumnType("datetime");

            builder.Property(n => n.ValorContabil)
                .HasColumnName("valcontab");

            // codtran backs the Transportadora relationship, while codtran2 further down has no
            // navigation.
            builder.Property(n => n.CodigoTransportadora)
                .HasColumnName("codtran")
                .HasColumnType("varchar");

            builder.Property(n => n.Cfop)
                .HasColumnName("cfo")
                .HasColumnType("varchar");

            builder.Property(n => n.TPO)
                .HasColumnName("Tpo")
                .HasColumnType("varchar");

            builder.Property(n => n.ModeloNF)
                .HasColumnName("ModeloNF")
                .HasColumnType("varchar");

            // Writing maps true to 1 and false or null to 0, so null is never stored. Reading
            // treats null and 0 as false and any other value as true; a stored 2 reads back as
            // true.
            builder.Property(d => d.RecalcularCustoMedio)
                .HasColumnName("REC_CUSTO")
                .HasConversion(v => v == true ? (byte?)1 : (byte?)0,
                                v => (v ?? 0) != 0);

            // Unlike REC_CUSTO, null stays null both ways. Only an exact 1 reads as true, so a
            // stored 2 reads as false here.
            builder.Property(d => d.IntegracaoFaturamento)
                .HasColumnName("fat")
                .HasConversion(to => to.HasValue ? (to.Value ? 1 : 0) : (decimal?)null,
                                from => from.HasValue ? from.Value == 1 : (bool?)null);

            // est is a varchar with no conversion, so it is read as stored rather than as one of
            // the 1/0 integration flags around it.
            builder.Property(n => n.IntegracaoEstoque)
                .HasColumnName("est")
                .HasColumnType("varchar");
            
            // rec, ctb and lif below use the same null-preserving rule as fat.
            builder.Property(d => d.IntegracaoContaReceber)
                .HasColumnName("rec")
                .HasConversion(to => to.HasValue ? (to.Value ? 1 : 0) : (decimal?)null,
                                from => from.HasValue ? from.Value == 1 : (bool?)null);

            builder.Property(d => d.IntegracaoContabilidadeGeral)
                .HasColumnName("ctb")
                .HasConversion(to => to.HasValue ? (to.Value ? 1 : 0) : (decimal?)null,
                                from => from.HasValue ? from.Value == 1 : (bool?)null);

            builder.Property(d => d.IntegracaoLivrosFiscais)
                .HasColumnName("lif")
                .HasConversion(to => to.HasValue ? (to.Value ? 1 : 0) : (decimal?)null,
                                from => from.HasValue ? from.Value == 1 : (bool?)null);

            builder.Property(n => n.CodigoMeioTransporte)
                .HasColumnName("codmetra")
                .HasColumnType("varchar");

            builder.Property(n => n.CodigoRoteiro)
                .HasColumnName("codrote")
                .HasColumnType("varchar");

            builder.Property(n => n.CodigoTransportadora2)
                .HasColumnName("codtran2")
                .HasColumnType("varchar");

            builder.Property(n => n.PedidoImpo)
                .HasColumnName("pedimpo")
                .HasColumnType("varchar");

            builder.Property(n => n.TipoNota)
                .HasColumnName("tiponota")
                .HasColumnType("varchar");

            builder.Property(n => n.CodigoNaturezaOperacao)
                .HasColumnName("codnatop");

            builder.Property(n => n.DocumentoDeOrigemOid)
                .HasColumnName("OidDocDeOrigem");

            builder.Property(n => n.FilialTransferencia)
                .HasColumnName("filtransf");

            builder.Property(n => n.Desconto)
                .HasColumnName("DESCONTO");

            builder.Property(n => n.NumeroNotaFiscalEcf)
                .HasColumnName("numnfecf")
                .HasColumnType("varchar");

            builder.Property(n => n.ValorFrete)
                .HasColumnName("VALFRETE");

            builder.Property(n => n.ValorSeguro)
                .HasColumnName("VALSEGURO");

            builder.Property(n => n.ValorSubstituicaoTributaria)
                .HasColumnName("VALSUBSTRI");

            // A required, non-Unicode, fixed length of 5 describes a char-style column rather than
            // varchar.
            builder.Property(n => n.CodigoVendedor)
            .HasColumnName("codvend")
                .IsRequired()
                .HasMaxLength(5)
                .IsUnicode(false)
                .IsFixedLength();

            builder.Property(e => e.EspecieDocumento)
                .HasColumnName("espdoc")
                .IsRequired()
                .HasMaxLength(3)
                .IsUnicode(false)
                .IsFixedLength();

            // EF Core leaves this column out of an insert when the property holds its CLR default,
            // so the database fills 7. If the property is an int, an explicit 0 is therefore saved
            // as 7.
            builder.Property(e => e.CondicaoPagamentoOid)
                .HasColumnName("condpag")
                .HasDefaultValue(7);

            builder.Property(e => e.Estado)
                .HasColumnName("estado")
                .IsRequired()
                .HasMaxLength(2)
                .IsUnicode(false)
                .IsFixedLength();

            // decimal(15, 2) allows 13 digits before the point and 2 after.
            builder.Property(e => e.ValorIsentoIcms)
                .HasColumnName("valsemicm")
                .HasColumnType("decimal(15, 2)");

            // Same nonzero rule as REC_CUSTO, but the column is decimal; null is written as 0.
            builder.Property(d => d.Atualizado)
                .HasColumnName("atualiz")
                .HasConversion<decimal?>(writeValue => writeValue == true ? new decimal(1) : new decimal(0),
                               readValue => (readValue ?? 0) != 0);

            // numeric(1, 0) holds a single digit and has no conversion, so the property type maps
            // directly.
            builder.Property(e => e.FlagEmissao)
                .HasColumnType("numeric(1, 0)")
                .HasColumnName("flagemit");

            // Same nonzero rule as atualiz.
            builder.Property(n => n.Integrado)
                .HasColumnName("integrado")
                .HasConversion<decimal?>(v => v == true ? new decimal(1) : new decimal(0),
                                               v => (v ?? 0) != 0);

            //FKs

            builder.HasMany(n => n.ItensNota)
                .WithOne(i => i.Nota);

            // A WithMany call without arguments means VendaRegistradaCaixa has no navigation back
            // to its notes.
            builder.HasOne(n => n.VendaRegistradaCaixa)
                .WithMany()
                .HasForeignKey(v => v.NumeroOrdemVenda);

            builder.HasOne(e => e.ComplementoNotaFiscalSaida)
                .WithMany()
                .HasForeignKey(e => e.NumeroOrdem);

            // This relationship is declared optional, so a note can load without an XML row. The
            // complement relationship on the same key does not make this call.
            builder.HasOne(e => e.NotaEletronicaXml)
                .WithMany()
                .HasForeignKey(e => e.NumeroOrdem)
                .IsRequired(false);

            builder.HasOne(e => e.Transportadora)
                .WithMany()
                .HasForeignKey(e => e.CodigoTransportadora);

            // HasPrincipalKey joins on Filial's CodigoFilial instead of its primary key, matching
            // the varchar FILIAL value directly.
            builder.HasOne(e => e.Filial)
                .WithMany()
                .HasPrincipalKey(e => e.CodigoFilial)
                .HasForeignKey(e => e.CodigoFilial);

            // codclie links each note to its Cliente, with no collection on the client side.
            builder.HasOne(e => e.Cliente)
                .WithMany()
                .HasForeignKey(e => e.CodigoCliente);
        }
    }
}
