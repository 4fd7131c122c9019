/*
 * Maps the CobrancaPixAPrazo table and its link to history rows. Each row is keyed by a
 * 35-character integration id, is unique per order and instalment, and has many
 * CobrancaPixAPrazoHistorico rows.
 */
using Enterprise.Models;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Enterprise.ModelsConfiguration
{
    public class CobrancaPixAPrazoConfiguration : IEntityTypeConfiguration<CobrancaPixAPrazo>
    {
        public void Configure(EntityTypeBuilder<CobrancaPixAPrazo> builder)
        {
            builder.ToTable("CobrancaPixAPrazo");

            builder.HasKey(c => c.IDIntegracao); 
            // char(35) is fixed width, so shorter ids are padded to 35 characters.
            builder.Property(c => c.IDIntegracao).HasColumnType("char(35)").IsRequired();
            // GETDATE() fills these columns in the database when an insert leaves them at the CLR
            // default; EF does not refresh AtualizadoEm on update.
            builder.Property(c => c.CriadoEm).HasColumnType("datetime").HasDefaultValueSql("GETDATE()").IsRequired();
            builder.Property(c => c.AtualizadoEm).HasColumnType("datetime").HasDefaultValueSql("GETDATE()").IsRequired();
            builder.Property(c => c.NumeroPedido).IsRequired();
            builder.Property(c => c.IDParcela).IsRequired();
            builder.Property(c => c.Requisicao).HasColumnType("varchar(254)").IsRequired();
            builder.Property(c => c.PayloadRequisicao).HasColumnType("varchar(max)").IsRequired();
            builder.Property(c => c.Status).HasColumnType("varchar(100)").IsRequired();
            builder.Property(c => c.Observacao).HasColumnType("varchar(254)");

            // A second row with the same NumeroPedido and IDParcela fails on insert; for example,
            // order 100 with instalment 1 can exist only once.
            builder.HasIndex(c => new { c.NumeroPedido, c.IDParcela }).IsUnique().HasDatabaseName("UQ_CobrancaPixAPrazo_NumeroPedido_IDParcela");
            // Restrict refuses to delete a charge that still has history rows instead of
            // cascading, so the history must be removed first.
            builder.HasMany(c => c.Historicos).WithOne(h => h.CobrancaPixAPrazo).HasForeignKey(h => h.IDIntegracaoCobrancaPIXAPrazo).OnDelete(DeleteBehavior.Restrict);

        }
    }
}
