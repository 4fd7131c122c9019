/*
 * Maps TextoPadrao onto the CadTextCad table, keyed by the product code, and binds each property
 * to its short column name. Most text fields are forced to varchar, and two flags get value
 * converters: ComissaoRestrita is stored as a nullable decimal 1/0 and UtilizadoNaVenda as an
 * "S"/"N" string.
 */
using System;
using Microsoft.EntityFrameworkCore;

namespace Enterprise.Models.Configuration;

public class TextoPadraoConfiguration : IEntityTypeConfiguration<TextoPadrao>
{
    public void Configure(Microsoft.EntityFrameworkCore.Metadata.Builders.EntityTypeBuilder<TextoPadrao> builder)
    {
        builder.ToTable("CadTextCad");
        // The key is named by string rather than lambda, so renaming CodigoProduto without
        // updating the mapping would still compile through nameof but must match the property EF
        // Core sees.
        builder.HasKey(nameof(TextoPadrao.CodigoProduto));

        // The key column CodPro is varchar, so rows are identified by the product code text, not a
        // numeric id.
        builder.Property(c => c.CodigoProduto)
            .HasColumnType("varchar")
            .HasColumnName("CodPro");

        builder.Property(c => c.Descricao)
            .HasColumnType("varchar")
            .HasColumnName("descr");

        builder.Property(c => c.Descricao2)
            .HasColumnType("varchar")
            .HasColumnName("desctext2");

        builder.Property(c => c.Descricao3)
            .HasColumnType("varchar")
            .HasColumnName("desctext3");

        builder.Property(c => c.Descricao4)
            .HasColumnType("varchar")
            .HasColumnName("desctext4");

        builder.Property(c => c.Descricao5)
            .HasColumnType("varchar")
            .HasColumnName("desctext5");

        builder.Property(c => c.Unidade1)
            .HasColumnType("varchar")
            .HasColumnName("Unid1");

        builder.Property(c => c.Unidade2)
            .HasColumnType("varchar")
            .HasColumnName("Unid2");

        builder.Property(c => c.Unidade3)
            .HasColumnType("varchar")
            .HasColumnName("Unid3");

        builder.Property(c => c.DescricaoNfse)
            .HasColumnType("varchar")
            .HasColumnName("DESCRICAONFSE");

        builder.Property(c => c.PrecoVenda)
            .HasColumnName("precoven");

        builder.Property(c => c.PrecoVenda2)
            .HasColumnName("precoven2");

        builder.Property(c => c.TaxaIss)
            .HasColumnName("taxiss");

        builder.Property(c => c.IncidenciaIcms)
            .HasColumnName("incicms");

        builder.Property(c => c.AliquotaIcms)
            .HasColumnName("aliqicms");

        builder.Property(c => c.FatorConversao)
            .HasColumnName("faconv");

        // The r-prefixed columns hold Oid references and are mapped as plain scalars; no
        // navigation is configured for them in this class.
        builder.Property(c => c.TipoInsumoOid)
            .HasColumnName("rtipoinsumo");

        builder.Property(c => c.TipoServicoOid)
            .HasColumnName("rtiposervico");

        builder.Property(c => c.CategoriaOid)
            .HasColumnName("rcategoria");

        // Writing turns true into 1 and anything else into 0; reading treats a null passed in as 0
        // and returns true only for exactly 1, so 1 reads true while 0 or 2 reads false.
        builder.Property(c => c.ComissaoRestrita)
            .HasColumnName("comissaorestrita")
            .HasConversion<decimal?>
            (
                b => Convert.ToBoolean(b) == true ? (decimal?)1 : (decimal?)0,
                n => (n == null ? (decimal?)0 : n) == 1
            );

        builder.Property(c => c.TempoGarantia)
            .HasColumnName("tempogarantia");

        // Writing stores "S" for true and "N" otherwise; reading upper-cases the text first, so
        // "s" and "S" both read true and any other text, such as "N" or "X", reads false.
        builder.Property(c => c.UtilizadoNaVenda)
            .HasColumnType("varchar")
            .HasColumnName("utivenda")
            .HasConversion<string>(b => b == true ? "S" : "N", s => s.ToUpper().Equals("S"));

        builder.Property(c => c.Origem)
            .HasColumnType("varchar")
            .HasColumnName("origem");

        builder.Property(c => c.Status)
            .HasColumnType("varchar")
            .HasColumnName("status");

        builder.Property(c => c.CodigoMensagem)
            .HasColumnType("varchar")
            .HasColumnName("cm");

        builder.Property(c => c.CodigoClassificacaoFiscal)
            .HasColumnType("varchar")
            .HasColumnName("cf");

        builder.Property(c => c.CodigoNCM)
            .HasColumnType("varchar")
            .HasColumnName("codigoncm");

        builder.Property(c => c.CodigoCEST)
            .HasColumnType("varchar")
            .HasColumnName("cest");

        builder.Property(c => c.CodigoEXTIPI)
            .HasColumnType("varchar")
            .HasColumnName("extipi");

        builder.Property(c => c.CodigoServico)
            .HasColumnType("varchar")
            .HasColumnName("cod_lst");

        builder.Property(c => c.ClasseTextoPadrao)
            .HasColumnType("varchar")
            .HasColumnName("classetextopadrao");

        // Unlike the neighbouring text columns, this one gets no explicit varchar type, so its
        // column type follows EF Core's default for the property's CLR type.
        builder.Property(d => d.CodigoClassificacaoTributaria)
            .HasColumnName("cCLASSTRIB_CBSIBS");

        builder.Property(d => d.CodigoNBS)
            .HasColumnType("varchar")
            .HasColumnName("codigonbs");
    }
}
