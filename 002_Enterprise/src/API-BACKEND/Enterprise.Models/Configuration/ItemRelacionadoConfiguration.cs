/*
 * Maps the ItemRelacionado entity onto the ITEMRELACIONADO table. Four reference properties go to
 * R-prefixed columns as plain values, with no relationships configured.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Enterprise.Models.Configuration
{
    public class ItemRelacionadoConfiguration : IEntityTypeConfiguration<ItemRelacionado>
    {
        public void Configure(EntityTypeBuilder<ItemRelacionado> builder)
        {
            // Oid has no HasColumnName, so its column takes the property's name.
            builder
                .ToTable("ITEMRELACIONADO")
                .HasKey(d => d.Oid);

            builder
                .Property(d => d.GrupoOid)
                .HasColumnName("RGRUPO");

            builder
                .Property(d => d.ItemOid)
                .HasColumnName("RITEM");

            builder
                .Property(d => d.PapelOid)
                .HasColumnName("RPAPEL");

            builder
                .Property(d => d.AssociadoOid)
                .HasColumnName("RASSOCIADO");
        }
    }
}
