/*
 * Maps the NotaFiscalEntrada entity onto the NFEntraCad table for Entity Framework Core: it sets
 * the key, gives each property its column name, fixes some column types, stores boolean flags as
 * numbers, and links the note to its items and to its complement record. EF Core runs Configure
 * when it builds the model, so any change here alters how every query and save reads or writes
 * this entity.
 */
using Enterprise.Models;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Enterprise.ModelsConfiguration;

public class NotaFiscalEntradaConfiguration : IEntityTypeConfiguration<NotaFiscalEntrada>
{
    public void Configure(EntityTypeBuilder<NotaFiscalEntrada> builder)
    {
        builder.ToTable("NFEntraCad")
            .HasKey(n => n.NumeroOrdem);
        
        builder.Property(n => n.NumeroNota)
            .HasColumnName("numnota")
            .HasColumnType("varchar");
        
        builder.Property(n => n.Serie)
            .HasColumnName("serie")
            .HasColumnType("varchar");
        
        builder.Property(n => n.OidFornecedor)
            .HasColumnName("codfor");

        builder.Property(n => n.DataEmissao)
            .HasColumnName("dtemis")
            .HasColumnType("datetime");

        builder.Property(n => n.CodigoFilial)
            .HasColumnName("FILIAL")
            .HasColumnType("varchar");
        
        builder.Property(n => n.CodigoFilialTransferencia)
            .HasColumnName("filtransf")
            .HasColumnType("varchar");
        
        builder.Property(n => n.NumeroOrdem)
            .HasColumnName("numord");
        
        builder.Property(n => n.DataCancelamento)
            .HasColumnName("dtcancel")
            .HasColumnType("datetime");

        builder.Property(n => n.SituacaoLote)
            .HasColumnName("SitLote")
            .HasColumnType("varchar");

        builder.Property(n => n.IntegracaoEstoque)
            .HasColumnName("Est")
            .HasColumnType("varchar");

        builder.Property(n => n.TPO)
            .HasColumnName("Tpo")
            .HasColumnType("varchar");

        // Flag conversion used for the decimal flags: true is written as 1 and false as 0. On
        // read, a null or 0 becomes false and any other number becomes true, so a stored 2 reads
        // as true and is written back as 1.
        builder.Property(n => n.Atualizado)
            .HasColumnName("Atualiz")
            .HasConversion(
                v => (decimal?)(v == true ? 1 : 0),
                v => ((v ?? 0) != 0));

        // Uses the same true/false rule as Atualiz but carries the value as byte?, so the provider
        // type for this column differs from the decimal-backed flags.
        builder.Property(n => n.RecalcularCustoMedio)
            .HasColumnName("REC_CUSTO")
            .HasConversion(
                v => (byte?)(v == true ? 1 : 0),
                v => ((v ?? 0) != 0));

        // Follows the same byte? flag rule as REC_CUSTO, so a null column reads as false.
        builder.Property(n => n.AguardandoConferencia)
            .HasColumnName("AGUARDA_CONFERENCIA")
            .HasConversion(
                v => (byte?)(v == true ? 1 : 0),
                v => ((v ?? 0) != 0));
        
        builder.Property(n => n.ModeloNF)
            .HasColumnName("ModeloNF")
            .HasColumnType("varchar");
        
        builder.Property(n => n.EspecieDocumento)
            .HasColumnName("espdoc")
            .HasColumnType("varchar");

        builder.Property(n => n.DataChegada)
            .HasColumnName("dtcheg")
            .HasColumnType("datetime");

        builder.Property(n => n.DocumentoDeOrigemOid)
            .HasColumnName("OidDocDeOrigem");
        
        builder.Property(n => n.Desconto)
            .HasColumnName("Desconto");
        
        builder.Property(n => n.ValorContabil)
            .HasColumnName("VALCONTAB");
        
        builder.Property(n => n.CustoMedio)
            .HasColumnName("cmed")
            .HasConversion(
                v => (decimal?)(v == true ? 1 : 0),
                v => ((v ?? 0) != 0));
        
        builder.Property(n => n.CFOP)
            .HasColumnName("CFO");
        
        // Fixed-length, non-Unicode column of at most 3 characters. On providers that pad
        // fixed-length strings, a shorter code reads back with trailing spaces.
        builder.Property(n => n.CodigoTransportadora)
            .HasColumnName("codtran")
            .HasMaxLength(3)
            .IsUnicode(false)
            .IsFixedLength();
        
        builder.Property(n => n.Estado)
            .HasColumnName("estado").HasColumnType("varchar");

        // These properties set only a column name, so EF Core picks their column types by
        // convention from each CLR property type.
        builder.Property(n => n.CodigoNaturezaOperacao).HasColumnName("codnatop");
        builder.Property(n => n.ValorIsentoIcms).HasColumnName("valsemicm");
        builder.Property(n => n.ContaBancariaOid).HasColumnName("conta");
        builder.Property(n => n.LocalPortador).HasColumnName("localporta");
        builder.Property(n => n.ValorISS).HasColumnName("valiss");
        builder.Property(n => n.BaseCalculoISS).HasColumnName("baseiss");
        builder.Property(n => n.ValorOutrosIcms).HasColumnName("outricm");
        // This flag and the six after it share the decimal? conversion defined on Atualiz, so
        // nulls in any of these columns load as false.
        builder.Property(n => n.Integrado)
            .HasColumnName("integrado")
            .HasConversion(
                v => (decimal?)(v == true ? 1 : 0),
                v => ((v ?? 0) != 0));
        builder.Property(n => n.IntegracaoContaPagar)
            .HasColumnName("cpag")
            .HasConversion(
                v => (decimal?)(v == true ? 1 : 0),
                v => ((v ?? 0) != 0));
        builder.Property(n => n.IntegracaoLivroFiscal)
            .HasColumnName("lif")
            .HasConversion(
                v => (decimal?)(v == true ? 1 : 0),
                v => ((v ?? 0) != 0));
        builder.Property(n => n.IntegracaoContabilidadeGeral)
            .HasColumnName("ctb")
            .HasConversion(
                v => (decimal?)(v == true ? 1 : 0),
                v => ((v ?? 0) != 0));
        builder.Property(n => n.IntegracaoFluxoDeCaixa)
            .HasColumnName("flu")
            .HasConversion(
                v => (decimal?)(v == true ? 1 : 0),
                v => ((v ?? 0) != 0));
        builder.Property(n => n.IntegracaoCaixaBancos)
            .HasColumnName("cxa")
            .HasConversion(
                v => (decimal?)(v == true ? 1 : 0),
                v => ((v ?? 0) != 0));
        builder.Property(n => n.Contabilizado)
            .HasColumnName("contabilizado")
            .HasConversion(
                v => (decimal?)(v == true ? 1 : 0),
                v => ((v ?? 0) != 0));

        // One note has many items, and each item points back through Nota. No foreign key is named
        // here, so EF Core takes it from conventions or from the item's own configuration.
        builder.HasMany(n => n.ItensNota)
            .WithOne(i => i.Nota);

        // One-to-one link where the complement is the dependent side. Its NumeroOrdem column is
        // the foreign key to the note's NumeroOrdem, so each complement carries the same order
        // number as its note.
        builder.HasOne(c => c.ComplementoNotaFiscalEntrada)
            .WithOne(n => n.NotaFiscalEntrada)
            .HasForeignKey<ComplementoNotaFiscalEntrada>(n => n.NumeroOrdem);
    }
}
