/*
 * Maps professional commission settings onto the ComissaoProfissional table, with one row per
 * category.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Enterprise.Models.Configuration
{
    public class ComissaoProfissionalConfiguration : IEntityTypeConfiguration<ComissaoProfissional>
    {
        public void Configure(EntityTypeBuilder<ComissaoProfissional> builder)
        {
            // Keying on the category OID allows at most one commission rate and payment day per
            // category; a second entry for the same category would clash on the key.
            builder
                .ToTable("ComissaoProfissional")
                .HasKey(d => d.CategoriaOid);

            builder.Property(d => d.CategoriaOid).HasColumnName("OIDCATEGORIA");
            builder.Property(d => d.Comissao).HasColumnName("COMISSAO");
            builder.Property(d => d.DiaPagamento).HasColumnName("DIAPAGAMENTO");
        }
    }
}
