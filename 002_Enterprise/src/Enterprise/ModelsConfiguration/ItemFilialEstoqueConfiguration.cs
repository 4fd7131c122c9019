/*
 * Maps the per-branch stock row of a product onto the table ITEMFILEST through the EF Core fluent
 * API, and EF calls Configure once while it builds the model. The composite key and the two
 * foreign keys tie each row to a product and to a branch. Most numeric properties get a fixed
 * precision and scale. The boolean flags are stored in numeric columns through value converters
 * that differ in column type and in how they treat null. Some columns also get database defaults,
 * which come into play on insert.
 */
using Enterprise.Models;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using System;

namespace Enterprise.ModelsConfiguration
{
    public class ItemFilialEstoqueConfiguration : IEntityTypeConfiguration<ItemFilialEstoque>
    {
        public void Configure(EntityTypeBuilder<ItemFilialEstoque> builder)
        {
            #region Chave de registro
            builder.ToTable("ITEMFILEST");

            // Two columns make up the key, so there is one row per pair of branch code and product
            // code. Tracking two entities with the same pair in one context makes EF raise an
            // error.
            builder.HasKey(d => new
            {
                d.CodigoFilial,
                d.CodigoProduto,
            });

            // A varchar type with no length is given here, so EF does not enforce a maximum length
            // for this key column.
            builder.Property(d => d.CodigoFilial)
               .HasColumnName("FILIAL")
               .HasColumnType("varchar");

            builder.Property(d => d.CodigoProduto)
               .HasColumnName("CodPro")
               .HasColumnType("varchar");
            #endregion

            // A precision of 13 with a scale of 3 means 10 integer digits and 3 decimals, so the
            // largest value is 9999999999.999.
            builder.Property(d => d.Quantidade)
                .HasColumnName("Quant")
                .HasPrecision(13,3);

            builder.Property(d => d.QuantidadeEstoqueAntigo)
              .HasColumnName("EstEstrate")
              .HasPrecision(13,3);

            builder.Property(d => d.DigitoVerificador)
              .HasColumnName("DV");

            builder.Property(d => d.QuantidadePedido)
              .HasColumnName("QtdePed")
              .HasPrecision(13,3);

            // Writing stores true as 1, and false or null as 0. Reading turns a null column into
            // false and any nonzero value, such as 2, into true.
            builder.Property(d => d.ControlaLote)
              .HasColumnName("ControleLote")
              .HasConversion<int?>(v => v == true ? 1 : 0, v => (v ?? 0) != 0);

            // This follows the same rule as the converter above, but the column holds decimals.
            builder.Property(d => d.ControlaValidade)
              .HasColumnName("ControleValidade")
              .HasConversion<decimal?>(v => v == true ? 1m : 0m, v => (v ?? 0m) != 0m);

            builder.Property(d => d.QuantidadeEstoqueMinimo)
              .HasColumnName("estminimo")
              .HasPrecision(13, 3);

            builder.Property(d => d.QuantidadeEstoqueMaximo)
              .HasColumnName("estmaximo")
              .HasPrecision(13, 3);

            builder.Property(d => d.QuantidadeMinimaCompra)
              .HasColumnName("qtmincompr")
              .HasPrecision(13, 3);            

            builder.Property(d => d.QuantidadeReservada)
              .HasColumnName("qtdereserv")
              .HasPrecision(13, 3);

            builder.Property(d => d.CustoMedio)
              .HasColumnName("custmedio")
              .HasPrecision(17, 5);

            builder.Property(d => d.IcmsMedio)
              .HasColumnName("icmmedio")
              .HasPrecision(15, 5);

            builder.Property(d => d.CustoMedioSegundaMoeda)
              .HasColumnName("CMED2MOE")
              .HasPrecision(17, 5);

            // The column holds a floating-point number. The value is converted to double on write
            // and back to decimal on read, so a decimal that double cannot represent exactly does
            // not come back unchanged.
            builder.Property(d => d.SaldoEstoque)
              .HasColumnName("SaldoCust")
              .HasConversion(v => Convert.ToDouble(v), v => Convert.ToDecimal(v));

            builder.Property(d => d.TipoEntrega)
              .HasColumnName("TipoEntrega")
              .HasMaxLength(15)
              .IsUnicode(false);

            // EF omits the property from the INSERT when it holds its CLR default. The database
            // default of zero then fills the column.
            builder.Property(d => d.CreditoIcmsMedio)
              .HasColumnName("CREDICMSMEDIO")
              .HasDefaultValue(Decimal.Zero)
              .HasPrecision(20, 5);

            builder.Property(d => d.STMedia)
              .HasColumnName("STMEDIA")
              .HasDefaultValue(Decimal.Zero)
              .HasPrecision(20, 5);

            builder.Property(d => d.PISMedio)
              .HasColumnName("PISMEDIO")
              .HasPrecision(20, 5);

            builder.Property(d => d.COFINSMedio)
              .HasColumnName("COFINSMEDIO")
              .HasPrecision(20, 5);

            builder.Property(d => d.BaseSTMedia)
                .HasColumnName("BASESTMEDIA")
                .HasPrecision(15, 5);

            builder.Property(d => d.ICMSOperacaoMedio)
                .HasColumnName("ICMSOPMEDIO")
                .HasPrecision(15, 5);

            // Null passes through as null in both directions. On read, only 1 becomes true, so a
            // stored 2 reads as false. On insert, a null property is left to the column default,
            // which is false, converted to 0.
            builder.Property(d => d.BloquearVenda)
              .HasColumnName("BloquearVenda")
              .HasDefaultValue(false)
              .HasConversion<decimal?>(
                  to => to.HasValue ? to.Value ? 1 : 0 : null,
                  from => from.HasValue ? from.Value == 1 : null);

            // Unlike the nullable converters, any nonzero value reads as true here. A null
            // property writes 0 because null == true is false.
            builder.Property(d => d.BloqueiaReservaLote)
              .HasColumnName("BLOQUEIARESERVALOTE")
              .HasConversion<decimal>(v => v == true ? 1 : 0, v => v != 0);

            builder.Property(d => d.CustoContabil)
              .HasColumnName("CUSTOCONTABIL")
              .HasPrecision(19, 5);

            builder.Property(d => d.Localizacao)
              .HasColumnName("LOCALIZ")
              .HasColumnType("varchar");

            builder.Property(d => d.QuantidadeTransito)
              .HasColumnName("QtdeTransito")
              .HasPrecision(9, 3);

            builder.Property(d => d.QuantidadeUltimoRecebimento)
              .HasColumnName("QtUltRec")
              .HasPrecision(13, 3);

            builder.Property(d => d.DataUltimoRecebimento)
              .HasColumnName("DtUltRec")
              .HasColumnType("smalldatetime");

            builder.Property(d => d.QuantidadeUltimaCompra)
              .HasColumnName("QtUltComp")
              .HasDefaultValue(decimal.Zero)
              .HasPrecision(13, 3);

            builder.Property(d => d.DataUltimaCompra)
              .HasColumnName("DtUltComp")
              .HasColumnType("datetime");

            builder.Property(d => d.IcmsUltimaCompra)
              .HasColumnName("IcmUltComp")
              .HasDefaultValue(decimal.Zero)
              .HasPrecision(15, 2);

            builder.Property(d => d.PrecoUnitarioUltimaCompra)
              .HasColumnName("PrecoComp")
              .HasDefaultValue(decimal.Zero)
              .HasPrecision(15, 2);

            builder.Property(d => d.LoteEconomico)
              .HasColumnName("loteeconomico")
              .HasDefaultValue(decimal.Zero)
              .HasColumnType("numeric(13, 3)");

            builder.Property(d => d.SaldoMinimoEstoque)
              .HasColumnName("SALDOESTOQUE")
              .HasDefaultValue(Decimal.Zero)
              .HasColumnType("numeric(13, 3)");

            // A numeric(1, 0) column holds 0 to 9. Only 1 maps to true, so any other stored digit
            // reads as false. False, and also null if the property is nullable, is written as 0.
            builder.Property(d => d.ParticipaSugestaoCompras)
              .HasColumnName("SugestaoCompras")
              .HasColumnType("numeric(1, 0)")
              .HasConversion<decimal>(to => to == true ? 1 : 0, from => from == 1);


            // The column is read through a nullable byte, so null survives the round trip. Only 1
            // reads as true.
            builder.Property(d => d.BloqueiaEntregaFutura)
              .HasColumnName("BloqueiaRetiradaFut")
              .HasColumnType("numeric(1, 0)")
              .HasConversion<byte?>(
                  to => to.HasValue ? (byte?)(to.Value ? 1 : 0) : null,
                  from => from.HasValue ? from.Value == 1 : null);

            builder.Property(d => d.BloqueiaSolicitacaoTransferencia)
              .HasColumnName("BloqueiaTransf")
              .HasColumnType("numeric(1, 0)")
              .HasConversion<byte?>(
                  to => to.HasValue ? (byte?)(to.Value ? 1 : 0) : null,
                  from => from.HasValue ? from.Value == 1 : null);

            builder.Property(d => d.BloqueiaSugestaoAbastecimento)
              .HasColumnName("BloqueiaAbastecimento")
              .HasColumnType("numeric(1, 0)")
              .HasConversion<decimal>(to => to == true ? 1 : 0, from => from == 1);

            // This uses the same byte-based nullable mapping as the two flags above, but no column
            // type is declared.
            builder.Property(d => d.BloquearCompra)
              .HasColumnName("BloquearCompra")
              .HasConversion<byte?>(
                  to => to.HasValue ? (byte?)(to.Value ? 1 : 0) : null,
                  from => from.HasValue ? from.Value == 1 : null);

            // The flag is stored as a short. A null or false value is written as 0, and only 1
            // reads back as true.
            builder.Property(d => d.BloquearRecebimentoTransferencia)
              .HasColumnName("BloquearTransferencia")
              .HasConversion<short>(to => (short)(to == true ? 1 : 0), from => from == 1);

            builder.Property(d => d.VendaMinima)
              .HasColumnName("VendaMinima");

            // This column and the next one use decimal(13, 3) as an explicit column type instead
            // of HasPrecision, which gives the same precision and scale.
            builder.Property(d => d.QuantidadeNaoEntregueExpedicao)
              .HasColumnName("entrexp")
              .HasColumnType("decimal(13, 3)");

            builder.Property(d => d.QuantidadeNaoEntregueFutura)
              .HasColumnName("entrfut")
              .HasColumnType("decimal(13, 3)");


            #region Relacionamentos
            // Each product owns a collection of these rows. CodigoProduto, which is also part of
            // the key, serves as the foreign key.
            builder
                .HasOne(d => d.Produto)
                .WithMany(d => d.ItensFiliaisEstoques)
                .HasForeignKey(d => d.CodigoProduto);

            // WithMany() is called without an argument, so the branch has no collection pointing
            // back here. The join matches CodigoFilial on both sides. If that is not the branch's
            // primary key, EF treats it as an alternate key, which must then be unique.
            builder
                .HasOne(d => d.Filial)
                .WithMany()
                .HasForeignKey(d => d.CodigoFilial)
                .HasPrincipalKey(d => d.CodigoFilial);
                
            #endregion
        }
    }
}
