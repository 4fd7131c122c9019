/*
 * Maps Mensagem onto the TABMENSCAD table, matching readable property names to the table's short
 * lowercase column names so that EF Core reads and writes message records correctly.
 */
using Enterprise.Models;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Enterprise.Models.Configuration {
	public class MensagemConfiguration : IEntityTypeConfiguration<Mensagem> {
		public void Configure(EntityTypeBuilder<Mensagem> builder) {
			// The message code is the key, stored in the column named cm.
			builder.ToTable("TABMENSCAD").HasKey(d => d.CodigoMensagem);
			builder.Property(d => d.CodigoMensagem).HasColumnName("cm");
			builder.Property(d => d.DescricaoMensagem).HasColumnName("discrmens");
			builder.Property(d => d.UsoDaMensagem).HasColumnName("usomens");
			builder.Property(d => d.Tipo).HasColumnName("tipo");
			// The fiscal classification property reads from the ctipi column.
			builder.Property(d => d.ClassificacaoFiscal).HasColumnName("ctipi");
			builder.Property(d => d.DescricaoCodigoMensagem).HasColumnName("DESCRICAOMASCARA");
		}
	}
}
