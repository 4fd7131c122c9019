/*
 * Maps ManifestoCarga onto the MANIFESTOCARGA table, giving each property its column name so that
 * the owner document, name, RNTRC, plate and XML file are read from and written to the right
 * fields.
 */
using Enterprise.Models;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Enterprise.Models.Configuration {
	public class ManifestoCargaConfiguration : IEntityTypeConfiguration<ManifestoCarga> {
		public void Configure(EntityTypeBuilder<ManifestoCarga> builder) {
			// Numero alone is the key, so two manifests with the same number conflict when EF Core
			// tracks them.
			builder.ToTable("MANIFESTOCARGA").HasKey(m => m.Numero);
			builder.Property(m => m.Numero).HasColumnName("Numero");
			builder.Property(m => m.CgcCpfProprietario).HasColumnName("CGCCPFProprietario");
			builder.Property(m => m.NomeProprietario).HasColumnName("NomeProprietario");
			builder.Property(m => m.RntrcProprietario).HasColumnName("RNTRCProprietario");
			builder.Property(m => m.Placa).HasColumnName("Placa");
			// The property name differs from the ArqXML column, so that column name has to be set
			// here.
			builder.Property(m => m.ArquivoXml).HasColumnName("ArqXML");
		}
	}
}
