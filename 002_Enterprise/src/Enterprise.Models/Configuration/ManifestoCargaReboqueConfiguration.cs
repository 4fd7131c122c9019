/*
 * Maps ManifestoCargaReboque onto the MANIFESTOCARGAREBOQUE table, linking each owner and plate
 * property to its column so that EF Core can load and save trailer rows.
 */
using Enterprise.Models;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Enterprise.Models.Configuration {
	public class ManifestoCargaReboqueConfiguration : IEntityTypeConfiguration<ManifestoCargaReboque> {
		public void Configure(EntityTypeBuilder<ManifestoCargaReboque> builder) {
			// CodTran is the only key, so EF Core identifies each trailer row by that code alone.
			builder.ToTable("MANIFESTOCARGAREBOQUE").HasKey(m => m.CodTran);
			builder.Property(m => m.CodTran).HasColumnName("CodTran");
			builder.Property(m => m.CgcCpfProprietario).HasColumnName("CGCCPFProprietario");
			builder.Property(m => m.NomeProprietario).HasColumnName("NomeProprietario");
			builder.Property(m => m.RntrcProprietario).HasColumnName("RNTRCProprietario");
			builder.Property(m => m.Placa).HasColumnName("Placa");
		}
	}
}
