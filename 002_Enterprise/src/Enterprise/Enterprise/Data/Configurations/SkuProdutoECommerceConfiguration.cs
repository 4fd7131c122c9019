/*
 * Maps the SkuProdutoECommerce entity onto the SKU_PRODUTO_ECOMMERCE table for Entity Framework
 * Core when the model is built. It sets each column name, the decimal precision for prices,
 * percentages, dimensions and weights, and varchar types for two text columns. It also converts
 * five nullable boolean flags to numeric columns and links each SKU to its platform and product by
 * foreign key.
 */
using Enterprise.Models.Configuration;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Enterprise.Models.Configuration
{
    public class SkuProdutoECommerceConfiguration : IEntityTypeConfiguration<SkuProdutoECommerce>
    {
        public void Configure(EntityTypeBuilder<SkuProdutoECommerce> builder)
        {
            // Id is the primary key, and every column name below must match the database exactly,
            // since none follow EF naming conventions.
            builder.ToTable("SKU_PRODUTO_ECOMMERCE").HasKey(d => d.Id);
            builder.Property(d => d.Id).HasColumnName("ID");
            // CodigoProduto and Nome are forced to non-Unicode varchar instead of the provider's
            // default string type.
            builder.Property(d => d.CodigoProduto).HasColumnName("CodPro").HasColumnType("varchar");
            builder.Property(d => d.PlataformaECommerceOid).HasColumnName("RPLATAFORMA");
            builder.Property(d => d.Codigo).HasColumnName("CODIGO");
            builder.Property(d => d.Nome).HasColumnName("NOME").HasColumnType("varchar");
            builder.Property(d => d.Referencia).HasColumnName("REFERENCIA");
            builder.Property(d => d.ProdutoECommerceId).HasColumnName("RPRODUTOECOMMERCE");
            // Precision 18,2 keeps two decimal places, so a price such as 10.999 cannot be stored
            // with all its digits.
            builder.Property(d => d.Preco).HasColumnName("PRECO").HasPrecision(18, 2);
            builder.Property(d => d.PrecoDeLista).HasColumnName("PRECODELISTA").HasPrecision(18, 2);
            // Precision 5,2 caps the percentage at 999.99; a value of 1000 or more does not fit
            // the column.
            builder.Property(d => d.PercentualAcrescimoPrecoLista).HasPrecision(5, 2).HasColumnName("PERCACRESCIMOPRECOLISTA");
            // Dimensions, weights and the unit multiplier all use four decimal places, for example
            // 0.1234 metres.
            builder.Property(d => d.Altura).HasPrecision(18, 4).HasColumnName("ALTURA");
            builder.Property(d => d.Comprimento).HasPrecision(18, 4).HasColumnName("COMPRIMENTO");
            builder.Property(d => d.Largura).HasPrecision(18, 4).HasColumnName("LARGURA");
            builder.Property(d => d.PesoKilos).HasPrecision(18, 4).HasColumnName("PESOKG");
            builder.Property(d => d.PesoCubico).HasPrecision(18, 4).HasColumnName("PESOCUBICO");
            builder.Property(d => d.MultiplicadorUnidade).HasPrecision(18, 4).HasColumnName("MULTIPLICADORUNIDADE");
            builder.Property(d => d.Unidade).HasColumnName("UNIDADE");
            builder.Property(d => d.ModalidadeFrete).HasColumnName("MODALIDADEFRETE");
            builder.Property(d => d.AlturaReal).HasPrecision(18, 4).HasColumnName("ALTURAREAL");
            builder.Property(d => d.ComprimentoReal).HasPrecision(18, 4).HasColumnName("COMPRIMENTOREAL");
            builder.Property(d => d.LarguraReal).HasPrecision(18, 4).HasColumnName("LARGURAREAL");
            builder.Property(d => d.PesoRealKilos).HasPrecision(18, 4).HasColumnName("PESOREALKG");
            builder.Property(d => d.InicioOferta).HasColumnName("OFERTAINICIO");
            builder.Property(d => d.FimOferta).HasColumnName("OFERTAFIM");
            builder.Property(d => d.CodigoEan).HasColumnName("CODIGOEAN");
            builder.Property(d => d.Variacao1).HasColumnName("VARIACAO1");
            builder.Property(d => d.Variacao2).HasColumnName("VARIACAO2");
            builder.Property(d => d.DataAtualizacaoCadastro).HasColumnName("DATAATUALIZACAOCADASTRO");
            builder.Property(d => d.OidStatusCatalogo).HasColumnName("OIDSTATUSCATALOGO");
            builder.Property(d => d.CodigoCatalogo).HasColumnName("CODIGOCATALOGO");
            // On write, true becomes 1 and false or null becomes 0, cast to decimal? for a numeric
            // column; on read, null or 0 gives false and any non-zero value, such as 2, gives
            // true.
            builder.Property(d => d.Kit).HasConversion(
                val => (decimal?)((val ?? false) == true ? 1 : 0),
                val => (val ?? 0) != 0
            ).HasColumnName("KIT");            
            // Uses the same 1/0 conversion as Kit.
            builder.Property(d => d.EstoqueInfinito).HasConversion(
                val => (decimal?)((val ?? false) == true ? 1 : 0),
                val => (val ?? 0) != 0
            ).HasColumnName("ESTOQUEINFINITO");
            // Uses the same 1/0 conversion as Kit.
            builder.Property(d => d.Desativado).HasConversion(
                val => (decimal?)((val ?? false) == true ? 1 : 0),
                val => (val ?? 0) != 0
            ).HasColumnName("DESATIVADO");
            // Uses the same 1/0 conversion as Kit.
            builder.Property(d => d.IntegradoSite).HasConversion(
                val => (decimal?)((val ?? false) == true ? 1 : 0),
                val => (val ?? 0) != 0
            ).HasColumnName("INTEGRADOSITE");
            // Testing val == true gives the same result as the other flags: only true writes 1,
            // while false and null write 0.
            builder.Property(d => d.ProdutoSemVariacao).HasConversion(
                val => (decimal?)(val == true ? 1 : 0),
                val => (val ?? 0) != 0
            ).HasColumnName("PRODUTOSEMVARIACAO");
            // Many-to-one with no inverse collection on the platform, joined through
            // PlataformaECommerceOid (column RPLATAFORMA).
            builder.HasOne(d => d.PlataformaECommerce).WithMany().HasForeignKey(d => d.PlataformaECommerceOid);
            // Many-to-one with no inverse collection on the product, joined through
            // ProdutoECommerceId (column RPRODUTOECOMMERCE).
            builder.HasOne(d => d.ProdutoECommerce).WithMany().HasForeignKey(d=>d.ProdutoECommerceId);
        }
    }
}
