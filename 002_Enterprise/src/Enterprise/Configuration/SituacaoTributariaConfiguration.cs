/*
 * Maps the tax-situation entity to the CBSIBS_CST table, keyed by the CST code column, along with
 * its description and update fields.
 */
using Enterprise.Models;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Enterprise.Models.Configuration
{
    public class SituacaoTributariaConfiguration : IEntityTypeConfiguration<SituacaoTributaria>
    {
        public void Configure(EntityTypeBuilder<SituacaoTributaria> builder)
        {
            // Codigo is the primary key, so each CST code can appear only once in the table.
            builder.ToTable("CBSIBS_CST").HasKey(a => a.Codigo);


            builder.Property(a => a.Codigo).HasColumnName("CST");
            builder.Property(a => a.Descricao).HasColumnName("Descricao");
            builder.Property(a => a.AtualizadoEm).HasColumnName("AtualizadoEm");
            builder.Property(a => a.AtualizadoPor).HasColumnName("AtualizadoPor");
        }
    }
}
