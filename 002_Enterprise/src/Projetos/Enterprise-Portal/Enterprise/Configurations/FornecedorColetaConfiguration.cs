/*
 * Maps the FornecedorColeta entity to its table, keyed by Oid; no store types, lengths or
 * precisions are set.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Enterprise.Models;

namespace Enterprise.Models.Configuration;
public class FornecedorColetaConfiguration : IEntityTypeConfiguration<FornecedorColeta>
{
    public void Configure(EntityTypeBuilder<FornecedorColeta> builder)
    {
        builder.ToTable("FornecedorColeta").HasKey(c => c.Oid);
        // These Oid properties map as plain columns; no relationship to another entity is declared
        // in this configuration.
        builder.Property(c => c.DetalheColetaOid).HasColumnName("RDETALHECOLETA");
        builder.Property(c => c.FornecedorOid).HasColumnName("RFORNECEDOR");
        builder.Property(c => c.FormaDePagarOid).HasColumnName("RFORMADEPAGAR");
        builder.Property(c => c.CategoriaOid).HasColumnName("RCATEGORIA");
        builder.Property(c => c.Data).HasColumnName("DATA");
        builder.Property(c => c.DataEntrega).HasColumnName("DATADEENTREGA");
        builder.Property(c => c.Quantidade).HasColumnName("QUANTIDADE");
        builder.Property(c => c.ValorInicial).HasColumnName("VALORINICIAL");
        builder.Property(c => c.ValorFinal).HasColumnName("VALORFINAL");
        // Unlike FichaDeCredito, Oid has no ValueGeneratedNever, so if it is numeric or a Guid,
        // EF's convention expects it generated on insert.
        builder.Property(c => c.Oid).HasColumnName("OID");
        builder.Property(c => c.ValorSubstituicaoTributaria).HasColumnName("VALSUBSTRI");
        builder.Property(c => c.ValorTributacaoAntecipada).HasColumnName("VALTRIBANTECIPADA");
        builder.Property(c => c.InsumoAlternativo).HasColumnName("INSUMOALTERNATIVO");
        builder.Property(c => c.PrecoInsumoAlternativo).HasColumnName("PRECOINSUMOALTERNATIVO");
    }
}
