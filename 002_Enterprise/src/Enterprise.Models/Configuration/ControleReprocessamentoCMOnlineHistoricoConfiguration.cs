/*
 * Maps the history of reprocessing control rows to ControleReprocessamentoCMOnlineHistorico. Each
 * row holds a Situacao, its date and optional error text for one parent row.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Enterprise.Models.Configuration
{
    public class ControleReprocessamentoCMOnlineHistoricoConfiguration : IEntityTypeConfiguration<ControleReprocessamentoCMOnlineHistorico>
    {
        public void Configure(EntityTypeBuilder<ControleReprocessamentoCMOnlineHistorico> builder)
        {
            builder.ToTable("ControleReprocessamentoCMOnlineHistorico");
            builder.HasKey(c => c.Id);
            builder.Property(c => c.Id).IsRequired().ValueGeneratedOnAdd();
            builder.Property(c => c.IdControleReprocessamentoCMOnline).IsRequired();
            builder.Property(c => c.Situacao).IsRequired();
            builder.Property(c => c.DataSituacao).IsRequired();
            builder.Property(c => c.MensagemErro).HasColumnType("nvarchar(max)");
            // This relationship has no navigation on either side.
            // IdControleReprocessamentoCMOnline becomes a foreign key to the parent's key, and
            // with no delete behavior set, EF Core's convention decides what happens when a parent
            // is deleted.
            builder.HasOne<ControleReprocessamentoCMOnline>().WithMany().HasForeignKey(c => c.IdControleReprocessamentoCMOnline);
        }
    }
}
