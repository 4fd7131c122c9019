/*
 * Maps ClassificacaoFiscal onto the ClaFiscCad table, keyed by the cf code, setting column names
 * and decimal precision for IPI, PIS, COFINS, import and tax-substitution rates. The two regime
 * rates RE_ALIQINTERNA and RE_ALIQINTERESTADUAL pass through value converters that store
 * non-positive values as 0 and read the decimal column back as a whole number. System is imported
 * only for the Convert calls in those converters.
 */
using System;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
namespace Enterprise.Models.Configuration;
public class ClassificacaoFiscalConfiguration : IEntityTypeConfiguration<ClassificacaoFiscal>
{
    public void Configure(EntityTypeBuilder<ClassificacaoFiscal> builder)
    {
        // The cf code, mapped just below, is the key, so EF Core identifies each fiscal
        // classification by it.
        builder.ToTable("ClaFiscCad")
            .HasKey(c => c.CodigoClassificacaoFiscal);
        
        builder.Property(c => c.CodigoClassificacaoFiscal)
            .HasColumnName("cf");

        builder.Property(c => c.ClassificacaoFiscalCompleta)
            .HasColumnName("clasfiscal");

        // HasPrecision(p, s) sets total digits and decimals: (6,2) allows values up to 9999.99,
        // and (4,2) on the PIS and COFINS rates below allows up to 99.99.
        builder.Property(c => c.PercentualIPI)
            .HasColumnName("percipi")
            .HasPrecision(6,2);

        builder.Property(c => c.IsentoOuOutro)
            .HasColumnName("isenoutr");

        builder.Property(c => c.CodigoDaMensagem)
            .HasColumnName("cm");

        builder.Property(c => c.Descricao)
            .HasColumnName("descricao");

        builder.Property(c => c.SubstituicaoTributaria)
            .HasColumnName("SUBSTRIB")
            .HasPrecision(5,2);

        builder.Property(c => c.CodigoImpressao)
            .HasColumnName("CODIGOIMPRESSAO");

        builder.Property(c => c.TipoIsencaoPISCOFINS)
            .HasColumnName("TIPOISENCAOPISCOFINS");

        // (15,2) allows 13 digits before the decimal point.
        builder.Property(c => c.ValorIsencaoPISCOFINS23)
            .HasColumnName("VALISENCAOPISCOFINS23")
            .HasPrecision(15, 2);

        builder.Property(c => c.ValorIsencaoPISCOFINS4)
            .HasColumnName("VALISENCAOPISCOFINS4")
            .HasPrecision(15, 2);
        
        builder.Property(c => c.CSTPISSaida)
            .HasColumnName("CSTPIS_SAIDA");

        builder.Property(c => c.CSTCOFINSSaida)
            .HasColumnName("CSTCOFINS_SAIDA");

        builder.Property(c => c.CSTPISEntrada)
            .HasColumnName("CSTPIS_ENTRADA");

        builder.Property(c => c.CSTCOFINSEntrada)
            .HasColumnName("CSTCOFINS_ENTRADA");

        builder.Property(c => c.AliquotaPIS)
            .HasColumnName("ALIQUOTA_PIS")
            .HasPrecision(4,2);
        
        builder.Property(c => c.AliquotaCOFINS)
            .HasColumnName("ALIQUOTA_COFINS")
            .HasPrecision(4,2);

        builder.Property(c => c.AliquotaCOFINSImportacao)
            .HasColumnName("ALIQCOFINSIMPORTACAO")
            .HasPrecision(4,2);

        builder.Property(c => c.AliquotaII)
            .HasColumnName("ALIQUOTAII")
            .HasPrecision(6,2);
        
        // The LP variants repeat the CST and rate columns, each mapped to its own _LP column; the
        // LP PIS and COFINS rates use (5,2), up to 999.99, while AliquotaPISImportacaoLP keeps
        // (4,2).
        builder.Property(c => c.CstPISSaidaLP)
            .HasColumnName("CSTPIS_SAIDA_LP");

        builder.Property(c => c.CstCOFINSSaidaLP)
            .HasColumnName("CSTCOFINS_SAIDA_LP");

        builder.Property(c => c.CstPISEntradaLP)
            .HasColumnName("CSTPIS_ENTRADA_LP");

        builder.Property(c => c.CstCOFINSEntradaLP)
            .HasColumnName("CSTCOFINS_ENTRADA_LP");

        builder.Property(c => c.AliquotaPISLP)
            .HasColumnName("ALIQUOTA_PIS_LP")
            .HasPrecision(5,2);

        builder.Property(c => c.AliquotaCOFINSLP)
            .HasColumnName("ALIQUOTA_COFINS_LP")
            .HasPrecision(5,2);

        builder.Property(c => c.AliquotaCOFINSImportacaoLP)
            .HasColumnName("ALIQCOFINSIMPORTACAO_LP")
            .HasPrecision(5,2);

        builder.Property(c => c.CodigoMensagemPIS)
            .HasColumnName("CM_PIS");

        builder.Property(c => c.CodigoMensagemCOFINS)
            .HasColumnName("CM_COFINS");

        builder.Property(c => c.AliquotaPISImportacao)
            .HasColumnName("AliqPisImportacao")
            .HasPrecision(4,2);

        builder.Property(c => c.AliquotaPISImportacaoLP)
            .HasColumnName("AliqPisImportacao_Lp")
            .HasPrecision(4,2);

        builder.Property(c => c.CodigoDeBeneficioFiscal)
            .HasColumnName("cBENEF");

        // On write the value is converted to decimal and anything at or below 0 is stored as 0; on
        // read a positive column value goes through Convert.ToInt32, which rounds to the nearest
        // integer with ties to even, so 12.5 reads as 12, 12.6 as 13, and -3 as 0. The (5,2)
        // precision applies to the stored decimal.
        builder.Property(c => c.AliquotaInternaRegimeEspecial)
            .HasColumnName("RE_ALIQINTERNA")
            .HasConversion(v => Convert.ToDecimal(v) > 0 ? Convert.ToDecimal(v) : 0, v => v > 0 ? Convert.ToInt32(v) : 0)
            .HasPrecision(5,2);

        // Same converter as the internal rate, so the interstate rate also loses its decimals when
        // read.
        builder.Property(c => c.ALiquotaInterestadualRegimeEspecial)
            .HasColumnName("RE_ALIQINTERESTADUAL")
            .HasConversion(v => Convert.ToDecimal(v) > 0 ? Convert.ToDecimal(v) : 0, v => v > 0 ? Convert.ToInt32(v) : 0)
            .HasPrecision(5,2);

        builder.Property(c => c.DesconsiderarValorIPIeDemaisDespesas)
            .HasColumnName("ST_SEM_IPI_DESP_RED_BASEICMS");

        builder.Property(d => d.CodigoClassificacaoTributaria)
            .HasColumnName("cCLASSTRIB_CBSIBS");
    }
}
