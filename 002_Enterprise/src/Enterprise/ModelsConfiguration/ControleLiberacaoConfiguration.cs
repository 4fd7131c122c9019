/*
 * Maps ControleLiberacao onto the CONTROLELIBERACAO table, giving each property its column name
 * and two of them database defaults.
 */
using Enterprise.Models;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Enterprise.ModelsConfiguration;

public class ControleLiberacaoConfiguration : IEntityTypeConfiguration<ControleLiberacao>
{
    public void Configure(EntityTypeBuilder<ControleLiberacao> builder)
    {
        builder.ToTable("CONTROLELIBERACAO");

        // Oid has no HasColumnName, so by convention the key column is named Oid.
        builder.HasKey(c => c.Oid);

        builder.Property(a => a.NumeroPedido).HasColumnName("RNUMPED");

        builder.Property(a => a.ItemOid).HasColumnName("RITEM");

        builder.Property(a => a.TipoLiberacao).HasColumnName("RTIPOLIBERACAO");

        builder.Property(a => a.CodigoSenhaLiberacao).HasColumnName("CODSEN").IsRequired().HasMaxLength(3).IsFixedLength().IsUnicode(false).HasDefaultValue(string.Empty);

        // No column type is given here, so the provider default applies, unlike the datetime
        // columns in the CIAP mappings.
        builder.Property(a => a.AtualizadoEm).HasColumnName("ATUALIZADOEM");

        // The default of 7 applies only when EF leaves the column out of an insert, which happens
        // when the property still holds its CLR default.
        builder.Property(a => a.ControleOid).HasColumnName("rOidControle").HasDefaultValue(7);

        builder.Property(a => a.ControleOld).HasColumnName("CONTROLEOLD").HasDefaultValue(7);

        builder.Property(a => a.Controle).HasColumnName("CONTROLE").HasMaxLength(254).IsUnicode(false);
    }
}
