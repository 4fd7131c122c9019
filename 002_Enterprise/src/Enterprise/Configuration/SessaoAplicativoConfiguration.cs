/*
 * Maps the application-session entity to the SessaoAplicativo table, keyed by Oid, and links each
 * row to one usage session. Properties not listed here keep EF Core's conventional mappings.
 */
using Enterprise.Models;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Enterprise.Models.Configuration
{
    public class SessaoAplicativoConfiguration : IEntityTypeConfiguration<SessaoAplicativo>
    {
        public void Configure(EntityTypeBuilder<SessaoAplicativo> builder)
        {
            builder.ToTable("SessaoAplicativo").HasKey(a => a.Oid);

            builder.Property(a => a.Oid).HasColumnName("OID");
            builder.Property(a => a.Inicio).HasColumnName("Inicio");
            builder.Property(a => a.Termino).HasColumnName("Termino");
            // The navigation name "SessaoDeUso" plus the principal key "Oid" gives
            // "SessaoDeUsoOid", so by convention EF Core takes this property as the relationship's
            // foreign key.
            builder.Property(a => a.SessaoDeUsoOid).HasColumnName("rSessaoDeUso");
            builder.Property(a => a.OidAplicativo).HasColumnName("rAplicativo");
            builder.Property(a => a.OidUsuario).HasColumnName("rUsuario");
            builder.Property(a => a.Estacao).HasColumnName("Estacao");
            builder.Property(a => a.Executavel).HasColumnName("Executavel");

            // This describes the same relationship as the HasMany call in
            // SessaoDeUsoConfiguration, so a renamed navigation must change in both files.
            builder.HasOne(e => e.SessaoDeUso)
           .WithMany(i => i.SessoesAplicativo);
        }
    }
}
