/*
 * Maps the FilaImpressaoDanfe entity onto the FilaImpressaoDanfe table for EF Core. It renames
 * each property to an upper-case column and fixes the widths of the short code columns. Configure
 * runs when the model is built, provided this configuration is applied to the model builder.
 */
using Enterprise.Models;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Enterprise.ModelsConfiguration
{
    public class FilaImpressaoDanfeConfiguration : IEntityTypeConfiguration<FilaImpressaoDanfe>
    {
        public void Configure(EntityTypeBuilder<FilaImpressaoDanfe> builder)
        {
            builder.ToTable("FilaImpressaoDanfe")
                   .HasKey(f => f.NumeroOrdem);

            // ValueGeneratedNever makes EF send the caller's NumeroOrdem on insert instead of
            // expecting the database to produce it, so every new row needs its number set
            // beforehand.
            builder.Property(f => f.NumeroOrdem)
                   .HasColumnName("NUMORD")
                   .ValueGeneratedNever();

            builder.Property(f => f.Filial)
                   .HasColumnName("FILIAL")
                   .HasColumnType("char(2)")
                   .IsUnicode(false);

            builder.Property(f => f.Formato)
                   .HasColumnName("FORMATO")
                   .HasColumnType("char(1)")
                   .IsUnicode(false);

            builder.Property(f => f.ImpressoraDestino)
                   .HasColumnName("IMPRESSORADESTINO")
                   .HasColumnType("varchar(100)");

            builder.Property(f => f.Origem)
                   .HasColumnName("ORIGEM")
                   .HasColumnType("char(1)")
                   .IsUnicode(false);

            builder.Property(f => f.Status)
                   .HasColumnName("STATUS");
        }
    }
}
