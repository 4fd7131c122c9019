/*
 * Maps ModalidadeFreteVTEX onto the MODALIDADE_FRETE_VTEX table, keyed by its code, with text
 * column types and a disabled flag for each shipping mode.
 */
using Enterprise.Models;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Enterprise.Models.Configuration {
	public class ModalidadeFreteVTEXConfiguration : IEntityTypeConfiguration<ModalidadeFreteVTEX> {
		public void Configure(EntityTypeBuilder<ModalidadeFreteVTEX> builder) {
			builder.ToTable("MODALIDADE_FRETE_VTEX").HasKey(d => d.Codigo);
			// The key is stored as a fixed-width char column, while name and description use
			// varchar.
			builder.Property(d => d.Codigo).HasColumnName("CODIGO").HasColumnType("char");
			builder.Property(d => d.NomeInterno).HasColumnName("NOMEINTERNO").HasColumnType("varchar");
			builder.Property(d => d.Descricao).HasColumnName("DESCRICAO").HasColumnType("varchar");
			// No conversion is set, so the property's type must match the DESATIVADO column
			// directly.
			builder.Property(d => d.Desativado).HasColumnName("DESATIVADO");
		}
	}
}
