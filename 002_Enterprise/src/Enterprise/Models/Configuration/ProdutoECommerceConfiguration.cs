/*
 * Maps the ProdutoECommerce entity onto the PRODUTO_ECOMMERCE table for Entity Framework Core.
 * Configure gives each property its upper-case column and stores four boolean flags as integer
 * columns through value converters. It also declares foreign-key links to brand, SKU, subcategory,
 * two variation characteristics, department and platform, plus the entity's collection of category
 * rows. EF Core runs Configure while building the model once the context applies this
 * configuration, so these mappings govern every query and save of the entity.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Enterprise.Models.Configuration
{

    public class ProdutoECommerceConfiguration : IEntityTypeConfiguration<ProdutoECommerce>
    {
        public void Configure(EntityTypeBuilder<ProdutoECommerce> builder)
        {
            // Id alone is the primary key, and EF tracks instances by it, so two tracked objects
            // with the same Id cannot coexist in one context.
            builder.ToTable("PRODUTO_ECOMMERCE").HasKey(d => d.Id);

            builder.Property(d => d.Id)
                .HasColumnName("ID");

            builder.Property(d => d.Codigo)
                .HasColumnName("CODIGO");

            // Only Nome gets an explicit varchar store type; the other text properties take
            // whatever type the provider infers for their CLR type.
            builder.Property(d => d.Nome)
                .HasColumnName("NOME")
                .HasColumnType("varchar");

            builder.Property(d => d.Descricao)
                .HasColumnName("DESCRICAO");

            builder.Property(d => d.DescricaoCurta)
                .HasColumnName("DESCRICAOCURTA");

            builder.Property(d => d.MarcaECommerceId)
                .HasColumnName("RMARCAECOMMERCE");

            builder.Property(d => d.Referencia)
                .HasColumnName("REFERENCIA");

            builder.Property(d => d.DescricaoMetaTag)
                .HasColumnName("DESCRICAOMETATAG");

            builder.Property(d => d.Titulo)
                .HasColumnName("TITULO");

            builder.Property(d => d.PalavrasChave)
                .HasColumnName("PALAVRASCHAVE");

            builder.Property(d => d.Link)
                .HasColumnName("LINK");

            builder.Property(d => d.LinkVideo)
                .HasColumnName("LINKVIDEO");

            builder.Property(d => d.Modelo)
                .HasColumnName("MODELO");

            builder.Property(d => d.Informacoes)
                .HasColumnName("INFORMACOES");

            builder.Property(d => d.Especificacoes)
                .HasColumnName("ESPECIFICACOES");

            builder.Property(d => d.SkuProdutoECommerceId)
                .HasColumnName("RSKUECOMMERCE");

            builder.Property(d => d.IdCaracteristicaVariacaoUm)
                .HasColumnName("RCARACTERISTICAVARIACAO1");

            builder.Property(d => d.IdCaracteristicaVariacaoDois)
                .HasColumnName("RCARACTERISTICAVARIACAO2");

            builder.Property(d => d.ProdutoVinculadoId)
                .HasColumnName("RPRODUTOVINCULADO");

            builder.Property(d => d.CodigoAlternativo)
               .HasColumnName("CODIGOALTERNATIVO");

            builder.Property(d => d.PlataformaECommerceOid)
                .HasColumnName("RPLATAFORMA");

            builder.Property(d => d.DataAtualizacaoCadastro)
                .HasColumnName("DATAATUALIZACAOCADASTRO");

            builder.Property(d => d.SubCategoriaECommerceId)
                .HasColumnName("RSUBCATEGORIA");

            builder.Property(d => d.DepartamentoECommerceId)
                .HasColumnName("RDEPARTAMENTO");

            builder.Property(d => d.OidStatusCatalogo)
                .HasColumnName("OIDSTATUSCATALOGO");
          
            builder.Property(d => d.CodigoCatalogo)
                .HasColumnName("CODIGOCATALOGO");

            builder.Property(d => d.MensagemAdicional)
                .HasColumnName("MENSAGEMADICIONAL");

            // Writes true as 1 and anything else as 0, and reads any nonzero integer as true, so a
            // stored 2 loads as true and is written back as 1 on the next save. The same pair of
            // converters is repeated for the next three flags.
            builder.Property(d => d.IntegradoSite)
                 .HasConversion(writeValue => writeValue == true ? 1 : 0,
                readValue => readValue != 0)
                .HasColumnName("INTEGRADOSITE");

            builder.Property(d => d.Desativado)
                .HasConversion(writeValue => writeValue == true ? 1 : 0,
                readValue => readValue != 0)
                .HasColumnName("DESATIVADO");

            builder.Property(d => d.BuscarAtualizacaoIntegrador)
                 .HasConversion(writeValue => writeValue == true ? 1 : 0,
                readValue => readValue != 0)
                .HasColumnName("BuscarAtualizacaoIntegrador");

            builder.Property(d => d.PossuiVariacao)
                .HasConversion(writeValue => writeValue == true ? 1 : 0,
                readValue => readValue != 0)
                .HasColumnName("POSSUIVARIACAO");


            // Each HasOne/WithMany pair declares a reference with no collection on the other side.
            // The named property is the foreign key, and it points at the related entity's primary
            // key.
            builder.HasOne(d => d.MarcaECommerce)
                .WithMany()
                .HasForeignKey(d => d.MarcaECommerceId);

            // SetNull makes EF clear SkuProdutoECommerceId on tracked products when their SKU
            // entity is deleted. The other relationships take EF's default delete behaviour, which
            // depends on whether their foreign key is nullable.
            builder.HasOne(d => d.SkuProdutoECommerce)
                .WithMany()
                .HasForeignKey(d => d.SkuProdutoECommerceId)
                .OnDelete(DeleteBehavior.SetNull);

            builder.HasOne(d => d.SubCategoriaECommerce)
                .WithMany()
                .HasForeignKey(d => d.SubCategoriaECommerceId);

            builder.HasOne(d => d.CaracteristicaVariacaoUm)
                .WithMany()
                .HasForeignKey(d => d.IdCaracteristicaVariacaoUm);

            builder.HasOne(d => d.CaracteristicaVariacaoDois)
                .WithMany()
                .HasForeignKey(d => d.IdCaracteristicaVariacaoDois);

            builder.HasOne(d => d.DepartamentoECommerce)
                .WithMany()
                .HasForeignKey(d => d.DepartamentoECommerceId);

            builder.HasOne(d => d.PlataformaECommerce)
                .WithMany()
                .HasForeignKey(d => d.PlataformaECommerceOid);

            // The reverse side is the ProdutoECommerce navigation on the category rows; no foreign
            // key is named here, so EF picks it by convention on the category entity.
            builder.HasMany(d => d.CategoriasProdutoECommerce)
                .WithOne(e => e.ProdutoECommerce);
        }
    }
}
