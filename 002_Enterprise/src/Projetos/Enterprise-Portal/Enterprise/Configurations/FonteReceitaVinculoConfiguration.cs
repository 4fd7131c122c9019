/*
 * Maps rows that tie a revenue source to a CodigoFilial and CodigoVendedor pair to table
 * FonteReceitaVinculo, keyed by Id.
 */
using Enterprise.Models;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Enterprise.Models.Configuration
{
    public class FonteReceitaVinculoConfiguration : IEntityTypeConfiguration<FonteReceitaVinculo>
    {
        public void Configure(EntityTypeBuilder<FonteReceitaVinculo> builder)
        {
            builder.ToTable("FonteReceitaVinculo")
                .HasKey(p => p.Id);

            builder.Property(p => p.Id)
                .HasColumnName("Id");

            builder.Property(p => p.IdFonteReceita)
                .HasColumnName("IdFonteReceita");

            // Filial and CodVend are marked required, making them non-nullable in the model;
            // IdFonteReceita gets no relationship here.
            builder.Property(p => p.CodigoFilial)
                .HasColumnName("Filial")
                .IsRequired();

            builder.Property(p => p.CodigoVendedor)
                .HasColumnName("CodVend")
                .IsRequired();
        }
    }
}
