/*
 * Maps ConfereSaidaComLote onto the table of the same name, keyed by item, internal lot and branch
 * together.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Enterprise.Models.Configuration
{
    public class ConfereSaidaComLoteConfiguration : IEntityTypeConfiguration<ConfereSaidaComLote>
    {
        public void Configure(EntityTypeBuilder<ConfereSaidaComLote> builder)
        {
            // Because Filial is part of the key, the same item and lot are stored separately for
            // each branch. NumeroCarga is not in the key, so each item, lot and branch row holds a
            // single carga value.
            builder.ToTable("ConfereSaidaComLote").HasKey(i => new { i.NumeroItem, i.LoteInterno, i.Filial });
            builder.Property(i => i.NumeroItem).HasColumnName("RITEM");
            builder.Property(i => i.LoteInterno).HasColumnName("LOTEINTERNO");
            builder.Property(i => i.NumeroCarga).HasColumnName("CARGA");
            builder.Property(i => i.QuantidadeConferido).HasColumnName("QTDCONFERIDO");
            builder.Property(i => i.Situacao).HasColumnName("SITUACAO");
            builder.Property(i => i.QuantidadeOriginal).HasColumnName("QTDORIGINAL");
            builder.Property(i => i.Filial).HasColumnName("FILIAL").HasColumnType("varchar");
        }
    }
}
