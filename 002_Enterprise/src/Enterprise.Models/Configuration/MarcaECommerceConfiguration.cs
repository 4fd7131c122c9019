/*
 * Maps MarcaECommerce onto the MARCA_ECOMMERCE table, setting the ID key, the varchar name column
 * and the platform and catalogue columns for EF Core.
 */
using Enterprise.Models;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Enterprise.Models.Configuration {
	public class MarcaECommerceConfiguration : IEntityTypeConfiguration<MarcaECommerce> {
		public void Configure(EntityTypeBuilder<MarcaECommerce> builder) {
			builder.ToTable("MARCA_ECOMMERCE").HasKey(d => d.Id);
			builder.Property(d => d.Id).HasColumnName("ID");
			builder.Property(d => d.Codigo).HasColumnName("CODIGO");
			builder.Property(d => d.Nome).HasColumnName("NOME").HasColumnType("varchar");
			// The platform reference is stored as a plain value in RPLATAFORMA, and no navigation
			// or foreign key is set up for it here.
			builder.Property(d => d.PlataformaECommerceOid).HasColumnName("RPLATAFORMA");
			builder.Property(d => d.CodigoCatalogo).HasColumnName("CODIGOCATALOGO");
		}
	}
}
