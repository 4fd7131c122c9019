/*
 * Maps the Promocao entity onto the PROMOCAO table, renaming each property to its column.
 * VendaIdentificada is an int in the model but passes through a byte conversion on its way to and
 * from the database. The date columns INICIO and TERMINO are mapped apart from the time-of-day
 * columns HORARIOINICIO and HORARIOTERMINO.
 */
using System;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Enterprise.Models.Configuration;

public class PromocaoConfiguration : IEntityTypeConfiguration<Promocao>
{
    public void Configure(EntityTypeBuilder<Promocao> builder)
    {
        builder.ToTable("PROMOCAO");

        builder.Property(i => i.OidTipoPromocao).HasColumnName("RTIPOPROMOCAO");
        builder.Property(i => i.OidTipoPlano).HasColumnName("RTIPOPLANO");
        builder.Property(i => i.OidTipoProduto).HasColumnName("RTIPOPRODUTO");
        builder.Property(i => i.Cor).HasColumnName("COR");
        builder.Property(i => i.Inicio).HasColumnName("INICIO");
        builder.Property(i => i.Termino).HasColumnName("TERMINO");
        builder.Property(i => i.ValorMinimo).HasColumnName("VALORMINIMO");
        builder.Property(i => i.DescontoGerente).HasColumnName("DESCONTOGERENTE");
        builder.Property(i => i.DescontoVendedor).HasColumnName("DESCONTOVENDEDOR");
        builder.Property(i => i.NumeroParcelas).HasColumnName("NUMEROPARCELAS");
        builder.Property(i => i.Carencia).HasColumnName("CARENCIA");
        builder.Property(i => i.FatorPromocao).HasColumnName("FATORPROMOCAO");
        builder.Property(i => i.TaxaPromocao).HasColumnName("TAXAPROMOCAO");
        builder.Property(i => i.BrindeUnico).HasColumnName("BRINDEUNICO");
        builder.Property(i => i.CondicaoParcela).HasColumnName("CONDICAOPARCELA");
        builder.Property(i => i.CondicaoCarencia).HasColumnName("CONDICAOCARENCIA");
        builder.Property(i => i.FatorEntrada).HasColumnName("FATORENTRADA");
        builder.Property(i => i.Entrada).HasColumnName("ENTRADA");
        builder.Property(i => i.PercentualComissaoOferta).HasColumnName("COMISOFERTA");
        builder.Property(i => i.PermitidoEcommerce).HasColumnName("PERMITIDOECOMMERCE");
        // Here ClienteCadastrado is a plain column of Promocao. It is a different member from the
        // ClienteCadastrado navigation that PromocaoCliente configures.
        builder.Property(i => i.ClienteCadastrado).HasColumnName("CLIENTECADASTRADO");
        builder.Property(i => i.HorarioInicio).HasColumnName("HORARIOINICIO");
        builder.Property(i => i.HorarioTermino).HasColumnName("HORARIOTERMINO");

        // Positive values are cast to byte, and zero or negative values are stored as 0. On read,
        // a positive byte becomes the same int. For example, 3 round-trips as 3, while -2 is saved
        // as 0 and read back as 0.
        builder.Property(i => i.VendaIdentificada)
            .HasColumnName("VENDAIDENTIFICADA")
            .HasConversion(
                writeValue => writeValue > 0 ? (byte)writeValue : (byte)0,
                readValue => readValue > 0 ? Convert.ToInt32(readValue) : 0 
            );
    }
}
