/*
 * Maps the DadosPagamentoNFe entity to the DadosPagamentoNFe table, renaming each property to its
 * column and fixing SQL types for the codes, amounts and identifiers. Entity Framework reads this
 * through the IEntityTypeConfiguration contract when building the model.
 */
using Enterprise.Models;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Enterprise.ModelsConfiguration;

public class DadosPagamentoNFeConfiguration : IEntityTypeConfiguration<DadosPagamentoNFe>
{
    public void Configure(EntityTypeBuilder<DadosPagamentoNFe> builder)
    {
        builder.ToTable("DadosPagamentoNFe").HasKey(d => d.Id);
        // The key is generated by the database on insert, so new rows leave Id unset and pick up
        // the stored value after saving.
        builder.Property(d => d.Id).HasColumnName("ID").ValueGeneratedOnAdd();
        builder.Property(d => d.NumeroOrdem).HasColumnName("NUMORD");
        // The char and numeric(1, 0) columns are fixed-width: non-Unicode char(2) pads shorter
        // codes with spaces on read.
        builder.Property(d => d.TPag).HasColumnName("tPag").HasColumnType("char(2)").IsUnicode(false);
        // numeric(15, 2) holds up to 13 integer digits and two decimals, so an amount like 1234.56
        // fits exactly.
        builder.Property(d => d.ValorPagamento).HasColumnName("vPag").HasColumnType("numeric(15, 2)");
        builder.Property(d => d.TipoIntegracao).HasColumnName("tpIntegra").HasColumnType("numeric(1, 0)");
        builder.Property(d => d.Cnpj).HasColumnName("CNPJ").HasColumnType("char(14)").IsUnicode(false);
        builder.Property(d => d.Bandeira).HasColumnName("tBand").HasColumnType("char(2)").IsUnicode(false);
        builder.Property(d => d.Autorizacao).HasColumnName("cAut").HasColumnType("char(20)").IsUnicode(false);
        // RDOCDEORIGEM is mapped only as a scalar column; no navigation or foreign key is set up
        // for it here.
        builder.Property(d => d.DocumentoDeOrigemOid).HasColumnName("RDOCDEORIGEM");
        builder.Property(d => d.IndicadorPagamento).HasColumnName("IndPag").HasColumnType("numeric(1, 0)");
        builder.Property(d => d.DescricaoPagamento).HasColumnName("xpag").HasColumnType("varchar(60)");
        builder.Property(d => d.IdentificadorTerminal).HasColumnName("IDTERMPAG").HasColumnType("varchar(40)");
        builder.Property(d => d.DataPagamento).HasColumnName("DPAG").HasColumnType("datetime");
        builder.Property(d => d.CnpjRecebedor).HasColumnName("CNPJReceb").HasColumnType("varchar(40)");
    }
}
