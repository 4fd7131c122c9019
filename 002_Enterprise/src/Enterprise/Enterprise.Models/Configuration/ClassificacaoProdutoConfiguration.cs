/*
 * Maps the product classification entity onto the ClassifCad table in Entity Framework Core, tying
 * each property to a legacy column and, for some, a SQL type, decimal precision or value
 * conversion. Configure keeps no state and only describes the model when it is applied to a model
 * builder.
 */
namespace Enterprise.Models.Configuration
{
    using Microsoft.EntityFrameworkCore;
    using Microsoft.EntityFrameworkCore.Metadata.Builders;

    public class ClassificacaoProdutoConfiguration : IEntityTypeConfiguration<ClassificacaoProduto>
    {
        public void Configure(EntityTypeBuilder<ClassificacaoProduto> builder)
        {
            builder.ToTable("ClassifCad")
                .HasKey(c => c.ID);

            builder.Property(c => c.ID)
                .HasColumnName("ID");

            builder.Property(c => c.Classificacao)
                .HasColumnName("clasprod")
                .HasColumnType("varchar");

            builder.Property(c => c.DescricaoClassificacao)
                .HasColumnName("descr")
                .HasColumnType("varchar");

            // The column holds a nullable decimal flag: writing maps true to 1, false to 0 and
            // null to null; reading treats null or 0 as false and any other value, such as 2, as
            // true, so a stored null reads back as false.
            builder.Property(c => c.Analitico)
                .HasColumnName("anal")
                .HasConversion(a => (a != null
                    ? a == true
                        ? (decimal?)1
                        : (decimal?)0
                    : null), a => a == null || ((decimal?)a).Value == 0 ? false : true);

            builder.Property(c => c.NaoEstaSendoUtilizado)
                .HasColumnName("sainalista");

            builder.Property(c => c.ParticipaCFEM)
                .HasColumnName("PARTICIPACFEM");

            // Precision 5, scale 2 allows values up to 999.99; the discount limits below use 4, 2,
            // allowing at most 99.99.
            builder.Property(c => c.PercentualCFEM)
                .HasColumnName("PERCENTUALCFEM")
                .HasPrecision(5, 2);

            builder.Property(c => c.PercentualComissao)
                .HasColumnName("PERCCOMISSAO")
                .HasPrecision(5, 2);

            builder.Property(c => c.PercentualDeDescontoMaximoParaGerente)
                .HasColumnName("PERCDESCMAXIMOGERENTE")
                .HasPrecision(4, 2);

            builder.Property(c => c.PercentualDeDescontoMaximoParaVendedor)
                .HasColumnName("PERCDESCMAXIMOVENDEDOR")
                .HasPrecision(4, 2);

            builder.Property(c => c.PagaComissaoIndicadoresOferta)
                .HasColumnName("PagaComissaoIndOferta");

            // Unlike Analitico, writing never produces null here: anything other than true,
            // including null, becomes 0; reading turns null or 0 into false and any other number
            // into true.
            builder.Property(c => c.Ativa)
                .HasColumnName("ATIVA")
                .HasConversion(
                    v => (int?)(v == true ? 1 : 0),
                    v => (v ?? 0) == 0 ? false : true);

            builder.Property(c => c.Similiaridade)
                .HasColumnName("SIMILARIDADE");

            builder.Property(c => c.DescricaoDetalhada)
                .HasColumnName("DESCRDETALHADA")
                .HasColumnType("varchar");

            builder.Property(c => c.PrioridadeDeEntrega)
                .HasColumnName("PRIORIDADEENTREGA");

            builder.Property(c => c.AtualizadoEm)
                .HasColumnName("AtualizadoEm");
        }
    }
}
