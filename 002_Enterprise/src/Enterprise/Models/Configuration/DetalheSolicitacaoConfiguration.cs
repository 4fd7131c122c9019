/*
 * Maps DetalheSolicitacao to DETALHESOLICITACAO, keyed by Oid, as a flat list of column mappings
 * with no relationships. References such as Unidade, Insumo and Solicitacao therefore load as raw
 * values and are never joined.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;



namespace Enterprise.Models.Configuration
{
    public class DetalheSolicitacaoConfiguration : IEntityTypeConfiguration<DetalheSolicitacao>
    {
        public void Configure(EntityTypeBuilder<DetalheSolicitacao> builder)
        {
            builder.ToTable("DETALHESOLICITACAO").HasKey(c => c.Oid);

            // Unidade through Solicitacao are mapped as scalar properties on R-prefixed columns,
            // not as navigations. Code needing the referenced rows must query them separately.
            builder.Property(c => c.Unidade).HasColumnName("RUNIDADE");

            builder.Property(c => c.Insumo).HasColumnName("RINSUMO");

            builder.Property(c => c.ItemOrcado).HasColumnName("RITEMORCADO");

            builder.Property(c => c.Situacao).HasColumnName("RSITUACAO");

            builder.Property(c => c.Categoria).HasColumnName("RCATEGORIA");

            builder.Property(c => c.Moeda).HasColumnName("RMOEDA");

            builder.Property(c => c.Solicitacao).HasColumnName("RSOLICITACAO");

            builder.Property(c => c.Quantidade).HasColumnName("QUANTIDADE");

            builder.Property(c => c.DataEntrega).HasColumnName("DATADEENTREGA");

            // Only Nome and Observacao are forced to varchar here.
            builder.Property(c => c.Nome).HasColumnName("NOME").HasColumnType("varchar");

            builder.Property(c => c.Codigo).HasColumnName("CODIGO");

            builder.Property(c => c.Observacao).HasColumnName("Observacao").HasColumnType("varchar");

            builder.Property(c => c.Ordem).HasColumnName("ORDEM");

            // The call order of these property mappings does not matter to EF Core. OID matches
            // the key set by HasKey above.
            builder.Property(c => c.Oid).HasColumnName("OID");

            builder.Property(c => c.Valor).HasColumnName("VALOR");

           

            
        }
    }
}
