/*
 * Maps the BaseCalculoFaturamento entity onto the BASECALFAT table for Entity Framework Core. It
 * gives each property its column name, and gives text columns a varchar column type. Configure
 * runs while the model is built, and the resulting names and conversions apply to every query and
 * save of this entity. Flag properties use two storage styles: some are stored as "S"/"N" text and
 * others as numeric 1/0.
 */
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Microsoft.EntityFrameworkCore;

namespace Enterprise.Models.Configuration
{
    public class BaseCalculoFaturamentoConfiguration : IEntityTypeConfiguration<BaseCalculoFaturamento>
    {
        public void Configure(EntityTypeBuilder<BaseCalculoFaturamento> builder)
        {
            builder.ToTable("BASECALFAT");
            // No key is declared here, so EF Core's convention takes the property named Id as the
            // key and maps it to the ID column.
            builder.Property(c => c.Id).HasColumnName("ID");
            builder.Property(c => c.CodigoProduto).HasColumnName("CODPRO").HasColumnType("varchar");
            builder.Property(c => c.BaseContribuinte).HasColumnName("BASECONT");
            builder.Property(c => c.BaseNaoContribuinte).HasColumnName("BASENCONT");
            builder.Property(c => c.CodigoMensagem).HasColumnName("CODMENS").HasColumnType("varchar");
            builder.Property(c => c.AliquotaContribuinte).HasColumnName("ALIQCONT");
            builder.Property(c => c.AliquotaNaoContribuinte).HasColumnName("ALIQNCONT");
            builder.Property(c => c.PercentualSubstituicaoTributaria).HasColumnName("PERCSUBTRI");
            builder.Property(c => c.EstadoOrigem).HasColumnName("ESTADOORIGEM").HasColumnType("varchar");
            builder.Property(c => c.EstadoDestino).HasColumnName("ESTADODESTINO").HasColumnType("varchar");
            builder.Property(c => c.BaseCalculoProduto).HasColumnName("BASECALCPRODUTO").HasColumnType("varchar");
            // This flag is stored as text: true writes "S" and false writes "N". On read the value
            // is upper-cased first, so "s" or "S" gives true and any other text, such as "N" or
            // "X", gives false.
            builder.Property(c => c.AliquotaProduto).HasColumnName("ALIQUOTAPRODUTO").HasColumnType("varchar").HasConversion(
                b => b ? "S" : "N",
                s => s.ToUpper().Equals("S"));
            builder.Property(c => c.TpO).HasColumnName("TPO").HasColumnType("varchar");
            builder.Property(c => c.CFOP).HasColumnName("CFO").HasColumnType("varchar");
            // ClassificacaoClienteOid gets no column type or conversion, so its stored type
            // follows the property's CLR type.
            builder.Property(c => c.ClassificacaoClienteOid).HasColumnName("CLASSIFICACAOCLIENTE");
            builder.Property(c => c.TipoCliente).HasColumnName("TIPOCLIENTE").HasColumnType("varchar");
            builder.Property(c => c.PercentualBaseDespesas).HasColumnName("PERCBASEDESPESAS");
            builder.Property(c => c.CodigoClassificacaoFiscal).HasColumnName("CF").HasColumnType("varchar");
            builder.Property(c => c.CFOPNaoContribuinte).HasColumnName("CFONCONT").HasColumnType("varchar");
            builder.Property(c => c.CodigoMensagemNaoContribuinte).HasColumnName("CODMENSNCONT").HasColumnType("varchar");
            builder.Property(c => c.TipoSubstituicaoVenda).HasColumnName("TIPOSUBSTVENDA").HasColumnType("varchar");
            builder.Property(c => c.Filial).HasColumnName("FILIAL").HasColumnType("varchar");
            builder.Property(c => c.AliquotaCreditoICMSST).HasColumnName("ALQCREDICMSST").HasColumnType("decimal");
            builder.Property(c => c.AliquotaDebitoICMSST).HasColumnName("ALQDEBICMSST").HasColumnType("decimal");
            // This flag is stored as a nullable decimal: true writes 1 and false writes 0. On
            // read, null is treated as 0, the value is cast to int and compared with 1, so a
            // stored 1 gives true while null, 0 or 2 give false.
            builder.Property(c => c.DiferencialAliquotaST).HasColumnName("DIFERENCIALALIQUOTAST").HasConversion<Nullable<decimal>>(b => (bool)b ? 1 : 0, n => (Nullable<decimal>)(int)(n ?? 0) == 1);
            builder.Property(c => c.TipoTributacao).HasColumnName("TIPOTRIBUTACAO").HasColumnType("varchar");
            builder.Property(c => c.DesconsiderarICMSProprioValorST).HasColumnName("DESCONSICMSPROPRIOVALORST").HasConversion<Nullable<decimal>>(b => (bool)b ? 1 : 0, n => (Nullable<decimal>)(int)(n ?? 0) == 1);
            // This uses the same "S"/"N" text pairing as AliquotaProduto, but the value is cast to
            // bool before it is written. The next two S/N flags are handled the same way.
            builder.Property(c => c.CargaTributariaMedia).HasColumnName("CARGATRIBUTARIAMEDIA").HasColumnType("varchar").HasConversion(
                b => (bool)b ? "S" : "N",
                s => s.ToUpper().Equals("S"));
            builder.Property(c => c.BaseCreditoICMSST).HasColumnName("BASECREDICMSST").HasColumnType("decimal");
            builder.Property(c => c.BaseDebitoICMSST).HasColumnName("BASEDEBICMSST").HasColumnType("decimal");
            builder.Property(c => c.ManterBasePadraoReducao).HasColumnName("MANTERBASEPADRAOREDUCAO").HasColumnType("varchar").HasConversion(
                b => (bool)b ? "S" : "N",
                s => s.ToUpper().Equals("S"));
            builder.Property(c => c.AliquotaEstado).HasColumnName("ALIQUOTAESTADO").HasColumnType("varchar").HasConversion(
                b => (bool)b ? "S" : "N",
                s => s.ToUpper().Equals("S"));
            // This uses the numeric 1/0 pairing from DiferencialAliquotaST rather than S/N text,
            // so only a stored 1 is read back as true. DesoneracaoICMS below works the same way.
            builder.Property(c => c.BaseCheiaDIFAL).HasColumnName("BASECHEIADIFAL").HasConversion<Nullable<decimal>>(b => (bool)b ? 1 : 0, n => (Nullable<decimal>)(int)(n ?? 0) == 1);
            builder.Property(c => c.PercentualFCP).HasColumnName("PERFCP");
            builder.Property(c => c.OptanteSimples).HasColumnName("OPTANTESIMPLES").HasColumnType("varchar");
            builder.Property(c => c.DesoneracaoICMS).HasColumnName("DESONERACAOICMS").HasConversion<Nullable<decimal>>(b => (bool)b ? 1 : 0, n => (Nullable<decimal>)(int)(n ?? 0) == 1);
            builder.Property(c => c.MotivoDesoneracaoICMS).HasColumnName("MOTDESICMS").HasColumnType("varchar");
            builder.Property(c => c.CodigoBeneficio).HasColumnName("CBENEF").HasColumnType("varchar");
            builder.Property(c => c.CargaLiquida).HasColumnName("CARGALIQUIDA");
            builder.Property(c => c.CodigoCEST).HasColumnName("CODIGOCEST").HasColumnType("varchar");
            builder.Property(c => c.Finalidade).HasColumnName("FINALIDADE").HasColumnType("varchar");
            builder.Property(c => c.Observacao).HasColumnName("OBSERVACAO").HasColumnType("varchar");
        }
    }
}
