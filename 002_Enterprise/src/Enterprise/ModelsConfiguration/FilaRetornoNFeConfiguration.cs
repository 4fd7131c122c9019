/*
 * Maps the FilaRetornoNFe entity to its table for EF Core, keyed by NumeroOrdem, with its short
 * codes stored as fixed-width non-Unicode char columns.
 */
using Enterprise.Models;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Enterprise.ModelsConfiguration
{
    public class FilaRetornoNFeConfiguration : IEntityTypeConfiguration<FilaRetornoNFe>
    {
        public void Configure(EntityTypeBuilder<FilaRetornoNFe> builder)
        {
            builder.ToTable("FilaRetornoNFe")
                .HasKey(p => p.NumeroOrdem);

            builder.Property(p => p.NumeroOrdem)
                .HasColumnName("NumOrd");

            builder.Property(p => p.AtualizadoEm)
                .HasColumnName("AtualizadoEm");

            builder.Property(p => p.Guid)
                .HasColumnName("Guid");

            // This works like the SituacaoNFe default in FilaNFe: EF omits the column on insert
            // while the property is null, and the database stores a single space.
            builder.Property(p => p.SituacaoNFe)
                .HasColumnName("SituacaoNFe")
                .HasMaxLength(2)
                .IsUnicode(false)
                .IsFixedLength(true)
                .HasDefaultValue(" ");

            // TipoES has no database default and holds at most one character.
            builder.Property(p => p.TipoES)
                .HasColumnName("TipoES")
                .HasMaxLength(1)
                .IsUnicode(false)
                .IsFixedLength(true);
        }
    }
}
