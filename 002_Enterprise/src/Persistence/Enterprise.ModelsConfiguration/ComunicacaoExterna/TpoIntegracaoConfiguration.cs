/*
 * Maps TpoIntegracao onto table TPOINTEGRACAO for Entity Framework Core, keyed by OID, with
 * R-prefixed key columns and varchar text columns.
 */
using Enterprise.Models;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Enterprise.ModelsConfiguration
{
    public class TpoIntegracaoConfiguration : IEntityTypeConfiguration<TpoIntegracao>
    {
        public void Configure(EntityTypeBuilder<TpoIntegracao> builder)
        {

            builder.ToTable("TPOINTEGRACAO");
            builder.HasKey(a => a.Oid);
            builder.Property(a => a.Oid).HasColumnName("OID");
            builder.Property(a => a.OidAplicativo).HasColumnName("RAPLICATIVO");
            builder.Property(a => a.OidLista).HasColumnName("RLISTA");
            builder.Property(a => a.OidDominio).HasColumnName("RDOMINIO");
            // The explicit varchar store type replaces the provider's default string mapping for
            // these text columns.
            builder.Property(a => a.Padrao).HasColumnName("PADRAO").HasColumnType("varchar");
            builder.Property(a => a.Questao).HasColumnName("QUESTAO").HasColumnType("varchar");
            builder.Property(a => a.NomeInterno).HasColumnName("NOMEINTERNO").HasColumnType("varchar");
            builder.Property(a => a.DescricaoExtra).HasColumnName("DESCRICAOEXTRA").HasColumnType("varchar");
            builder.Property(a => a.InformacaoMU).HasColumnName("INFORMACAOMU").HasColumnType("varchar");
            // Tipo is cast to a nullable double for storage and back through an int? cast, which
            // truncates. For example, 3 is written as 3.0, a stored 3.7 reads as 3, and null stays
            // null.
            builder.Property(d => d.Tipo).HasColumnName("TIPO").HasConversion(to => to.HasValue ? (double?)to : null, from => from.HasValue ? (int?)from : null);
        }
    }
}
