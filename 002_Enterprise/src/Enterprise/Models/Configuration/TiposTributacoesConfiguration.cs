/*
 * Maps the TipoTributacao entity onto the TIPOTRIBUTACAO table when EF Core applies this
 * configuration to the model, with Id as the single required primary key and the TIPO and
 * Descricao columns.
 */
using Enterprise.Models;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Enterprise.Models.Configuration
{
    public class TiposTributacoesConfiguration : IEntityTypeConfiguration<TipoTributacao>
    {
        public void Configure(EntityTypeBuilder<TipoTributacao> builder)
        {
            builder.ToTable("TIPOTRIBUTACAO")
                .HasKey(a => a.Id);

            builder.Property(a => a.Id)
                .HasColumnName("Id")
                .IsRequired();

            // Only the column name is set here, so the column's type and nullability follow from
            // the Tipo property's CLR type.
            builder.Property(a => a.Tipo)
                .HasColumnName("TIPO");

            builder.Property(a => a.Descricao)
                .HasColumnName("Descricao");
        }
    }
}
