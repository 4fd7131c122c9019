/*
 * Maps the payment-form entity to table FORMADEPAGAR and renames only TaxaPadrao; key and other
 * columns come from EF conventions.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Enterprise.Models;

namespace Enterprise.Models.Configuration;
public class FormaDePagarConfiguration : IEntityTypeConfiguration<FormaDePagar>
{
    public void Configure(EntityTypeBuilder<FormaDePagar> builder)
    {
         builder.ToTable("FORMADEPAGAR");

          builder.Property(f=> f.TaxaPadrao)
        .HasColumnName("TAXAPADRAO");
    }
}
