/*
 * Maps a reprocessing control entity to table ControleReprocessamentoCMOnline in the default
 * schema. Each row holds one DataEncerramento with its current Situacao, the date of that Situacao
 * and optional error text.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Enterprise.Models.Configuration
{
    public class ControleReprocessamentoCMOnlineConfiguration : IEntityTypeConfiguration<ControleReprocessamentoCMOnline>
    {
        public void Configure(EntityTypeBuilder<ControleReprocessamentoCMOnline> builder)
        {
            builder.ToTable("ControleReprocessamentoCMOnline");

            builder.HasKey(c => c.Id);
            builder.Property(c => c.Id).IsRequired().ValueGeneratedOnAdd();
            builder.Property(c => c.DataEncerramento).IsRequired();
            builder.Property(c => c.Situacao).IsRequired();
            builder.Property(c => c.DataSituacao).IsRequired();
            builder.Property(c => c.MensagemErro).HasColumnType("nvarchar(max)");
            // Because of the unique index, the database rejects a second row for a
            // DataEncerramento that is already stored.
            builder.HasIndex(c => c.DataEncerramento).IsUnique();
        }
    }
}
