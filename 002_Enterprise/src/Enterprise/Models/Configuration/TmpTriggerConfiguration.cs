/*
 * Maps TmpTrigger rows onto the lowercase tmp_trigger table, renaming each property to its
 * snake-style column name. No column is named for Id, so EF Core's convention gives it a column
 * named after the property.
 */
using Enterprise.Models;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Enterprise.Models.Configuration
{
    public class TmpTriggerConfiguration : IEntityTypeConfiguration<TmpTrigger>
    {
        public void Configure(EntityTypeBuilder<TmpTrigger> builder)
        {
            // The key combines Id and NumOrd, so the same Id may appear on several rows as long as
            // each has a different numord, and EF Core tracks an entity by that pair.
            builder.ToTable("tmp_trigger")
                .HasKey(x => new { x.Id, x.NumOrd });

            builder.Property(p => p.NumOrd).HasColumnName("numord");
            builder.Property(p => p.Mensagem).HasColumnName("mensagem");
            builder.Property(p => p.CodProTpo).HasColumnName("codpro_tpo");
            builder.Property(p => p.DataHora).HasColumnName("datahora");
            builder.Property(p => p.Cmed).HasColumnName("cmed");
            builder.Property(p => p.Atualiz).HasColumnName("atualiz");
            builder.Property(p => p.AtualizOld).HasColumnName("atualiz_old");
            builder.Property(p => p.Valor1).HasColumnName("valor1");
            builder.Property(p => p.Valor2).HasColumnName("valor2");
        }
    }
}
