/*
 * Maps the CobrancaPixAPrazoHistorico table. Each row is tied to one CobrancaPixAPrazo by its
 * char(35) id and holds a status, the request's returned response and a webhook payload.
 */
using Enterprise.Models;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Enterprise.ModelsConfiguration
{
    public class CobrancaPixAPrazoHistoricoConfiguration : IEntityTypeConfiguration<CobrancaPixAPrazoHistorico>
    {
        public void Configure(EntityTypeBuilder<CobrancaPixAPrazoHistorico> builder)
        {
            builder.ToTable("CobrancaPixAPrazoHistorico");

            builder.HasKey(h => h.ID);
            // The database generates ID on insert, so new rows should leave it unset.
            builder.Property(h => h.ID).ValueGeneratedOnAdd();
            // This is the foreign key configured from the CobrancaPixAPrazo side, so it must keep
            // the parent key's char(35) type.
            builder.Property(h => h.IDIntegracaoCobrancaPIXAPrazo).HasColumnType("char(35)").IsRequired();
            builder.Property(h => h.CriadoEm).HasColumnType("datetime").HasDefaultValueSql("GETDATE()").IsRequired();
            builder.Property(h => h.Status).HasColumnType("varchar(100)").IsRequired();
            builder.Property(h => h.RetornoRequisicao).HasColumnType("varchar(max)").IsRequired();
            builder.Property(h => h.Observacao).HasColumnType("varchar(254)");
            builder.Property(h => h.OidUsuario).IsRequired();
            // This column is required, so a null payload fails the NOT NULL column on save.
            builder.Property(h => h.PayloadWebhook).HasColumnType("varchar(max)").IsRequired();
            
        }
    }
}
