/*
 * Maps EmbalagemTinta to the EmbalagemFormula table, using CodigoEmbalagem as the primary key
 * rather than an Oid.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Enterprise.Models.Configuration
{
    public class EmbalagemTintaConfiguration : IEntityTypeConfiguration<EmbalagemTinta>
    {
        public void Configure(EntityTypeBuilder<EmbalagemTinta> builder)
        {
            builder.ToTable("EmbalagemFormula").HasKey(d => d.CodigoEmbalagem);
            builder.Property(d => d.CodigoEmbalagem).HasColumnName("CODEMBALAGEM");
            builder.Property(d => d.NomeEmbalagem).HasColumnName("NOMEEMBALAGEM");
            builder.Property(d => d.SistemaTintometrico).HasColumnName("SISTEMATINTOMETRICO");
            builder.Property(d => d.CodigoEmbalagemExterno).HasColumnName("CODEMBALAGEMEXTERNO");
            // Precision 18 with scale 3 allows up to 15 digits before the decimal point and 3
            // after, so a capacity of 3.6 is stored as 3.600.
            builder.Property(d => d.Capacidade).HasColumnName("CAPACIDADE").HasPrecision(18, 3);
            builder.Property(d => d.AtualizadoEm).HasColumnName("ATUALIZADOEM");
        }
    }
}
