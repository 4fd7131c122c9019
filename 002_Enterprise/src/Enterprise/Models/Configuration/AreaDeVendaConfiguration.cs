/*
 * Maps sales areas onto the AreaVenCad table, keyed by areavend, with the description in the
 * varchar column descr so EF treats it as non-Unicode text.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Enterprise.Models.Configuration
{
    public class AreaDeVendaConfiguration : IEntityTypeConfiguration<AreaDeVendas>
    {
        public void Configure(EntityTypeBuilder<AreaDeVendas> builder)
        {
            builder.ToTable("AreaVenCad").HasKey(a => a.IndetificadorAreaDeVendas);
            builder.Property(a => a.IndetificadorAreaDeVendas).HasColumnName("areavend");
            builder.Property(a => a.Descricao).HasColumnName("descr").HasColumnType("varchar");


        }
    }
}
