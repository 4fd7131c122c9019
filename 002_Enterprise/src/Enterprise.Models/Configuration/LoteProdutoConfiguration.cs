/*
 * Maps LoteProduto onto the Lote table for Entity Framework Core, setting column names and types,
 * decimal precision, the composite key, flag-to-number conversions and the links to Filial, Bitola
 * and Tonalidade, so every lot query and save follows these rules.
 */
using Enterprise.Models;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Enterprise.Models.Configuration {
	public class LoteProdutoConfiguration : IEntityTypeConfiguration<LoteProduto> {
		public void Configure(EntityTypeBuilder<LoteProduto> builder) {
			// A lot is identified by branch, product and internal lot number together, so the same
			// LoteInterno may repeat under another branch or product.
			builder.ToTable("Lote").HasKey(d => new {d.CodigoFilial, d.CodigoProduto, d.LoteInterno
			});
			builder.Property(d => d.CodigoFilial).HasColumnName("FILIAL").HasColumnType("varchar");
			builder.Property(d => d.NumeroOrdem).HasColumnName("NumOrd");
			builder.Property(d => d.CodigoProduto).HasColumnName("CodPro").HasColumnType("varchar");
			builder.Property(d => d.LoteInterno).HasColumnName("LoteInterno");
			builder.Property(d => d.Lote).HasColumnName("Lote");
			// Precision 13 with scale 3 keeps three decimals, so values up to 9999999999.999 fit.
			builder.Property(d => d.Quantidade).HasColumnName("Quantidade").HasPrecision(13, 3);
			builder.Property(d => d.DataLote).HasColumnName("DataLote");
			builder.Property(d => d.Validade).HasColumnName("Validade");
			builder.Property(d => d.LoteNotaFiscal).HasColumnName("LoteNF");
			builder.Property(d => d.Situacao).HasColumnName("Situacao");
			builder.Property(d => d.Observacao).HasColumnName("Observacao").HasColumnType("varchar");
			builder.Property(d => d.UsuarioOid).HasColumnName("Usuario");
			builder.Property(d => d.Data).HasColumnName("Data");
			builder.Property(d => d.QuantidadeEtiquetasImpressas).HasColumnName("QtdeEtiqImpressa").HasPrecision(6, 0);
			builder.Property(d => d.QuantidadeEntradaConferida).HasColumnName("qtdentradaconferida").HasPrecision(13, 3);
			builder.Property(d => d.OidBitola).HasColumnName("Bitola");
			builder.Property(d => d.OidTonalidade).HasColumnName("Tonalidade");
			builder.Property(d => d.PercentualComissao).HasColumnName("PERCOMISSAO").HasPrecision(6, 2);
			builder.Property(d => d.VendaMinima).HasColumnName("VendaMinima").HasPrecision(13, 3);
			// Id is not part of the key; the database fills it on insert, and Ignore stops EF Core
			// from writing a changed Id in later updates.
			builder.Property(d => d.Id).HasColumnName("ID").ValueGeneratedOnAdd().Metadata.SetAfterSaveBehavior(Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Ignore);
			// Written as a numeric 1 or 0, where true becomes 1 and false or unset becomes 0; when
			// read back, null gives false and any nonzero value gives true.
			builder.Property(d => d.VendeApenasSaldo).HasColumnName("VENDEAPENASSALDO").HasConversion(v => (v == true) ? (decimal?)1 : (decimal?)0, v => (v ?? 0) != 0);
			// Same flag mapping as above, but through an int column.
			builder.Property(d => d.FilialImportadora).HasColumnName("FilialImportadora").HasConversion(v => (v == true) ? (int?)1 : (int?)0, v => (v ?? 0) != 0);
			builder.Property(d => d.VendeSaldoOferta).HasColumnName("VendeSaldoOferta").HasConversion(v => (v == true) ? (decimal?)1 : (decimal?)0, v => (v ?? 0) != 0);
			// Joins on Filial's CodigoFilial, which EF Core then requires to be a unique key of
			// Filial.
			builder.HasOne(p => p.Filial).WithMany().HasPrincipalKey(p => p.CodigoFilial).HasForeignKey(p => p.CodigoFilial);
			builder.HasOne(p => p.Bitola).WithMany().HasForeignKey(p => p.OidBitola);
			builder.HasOne(p => p.Tonalidade).WithMany().HasForeignKey(p => p.OidTonalidade);
		}
	}
}
