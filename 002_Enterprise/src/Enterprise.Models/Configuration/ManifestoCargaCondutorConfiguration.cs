/*
 * Maps ManifestoCargaCondutor onto the MANIFESTOCARGACONDUTOR table, renaming its properties to
 * the table's columns and choosing the key.
 */
using Enterprise.Models;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Enterprise.Models.Configuration {
	public class ManifestoCargaCondutorConfiguration : IEntityTypeConfiguration<ManifestoCargaCondutor> {
		public void Configure(EntityTypeBuilder<ManifestoCargaCondutor> builder) {
			// The manifest reference is the key, so EF Core tracks at most one driver per
			// manifest, and ID is an ordinary column here.
			builder.ToTable("MANIFESTOCARGACONDUTOR").HasKey(d => d.IdManifestoCarga);
			builder.Property(d => d.IdManifestoCarga).HasColumnName("rManifestoCarga");
			builder.Property(d => d.Id).HasColumnName("ID");
			builder.Property(d => d.Nome).HasColumnName("NOME").HasColumnType("varchar");
			builder.Property(d => d.Cpf).HasColumnName("CPF");
		}
	}
}
