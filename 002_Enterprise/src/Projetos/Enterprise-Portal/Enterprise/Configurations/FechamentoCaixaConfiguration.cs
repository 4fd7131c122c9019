/*
 * Maps the cash-closing entity onto table DOCFCXACAD, giving each property its column name and,
 * for the text columns, a store type and length. Entity Framework Core applies this when it builds
 * the model, and any property not named here keeps its conventional column name.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Enterprise.Models;

namespace Enterprise.Models.Configuration;
public class FechamentoCaixaConfiguration : IEntityTypeConfiguration<FechamentoCaixa>
{
    public void Configure(EntityTypeBuilder<FechamentoCaixa> builder)
    {
        // HasNoKey makes the entity keyless, so rows can be queried but are never tracked, and
        // SaveChanges cannot insert, update or delete them.
        builder.ToTable("DOCFCXACAD")
            .HasNoKey();

        builder.Property(a => a.oidCaixa)
            .HasColumnName("CAIXA");

        builder.Property(a => a.DataFechamento)
            .HasColumnName("DATAFCXA");

        builder.Property(a => a.oidDocumento)
            .HasColumnName("DOCUMEN");

        // Declared as varchar with a maximum length of 20; Observacao below gets 254 and
        // Contabilizado a single char.
        builder.Property(a => a.Descricao)
            .HasColumnName("DESCR")
            .HasColumnType("varchar")
            .HasMaxLength(20);

        builder.Property(a => a.TipoValor)
            .HasColumnName("TIPOVALOR")
            .HasColumnType("varchar");

        builder.Property(a => a.Valor)
            .HasColumnName("VALORFCXA");

        builder.Property(a => a.Integrado)
            .HasColumnName("INTEGRADO")
            .HasColumnType("varchar");

        builder.Property(a => a.CodigoFilial)
            .HasColumnName("FILIAL")
            .HasColumnType("varchar");

        builder.Property(a => a.ValorApurado)
           .HasColumnName("VALORAPUR");

            builder.Property(a => a.ValorSangria)
                .HasColumnName("VALORSANG");

            builder.Property(a => a.ValorRecebimentoEntrega)
                .HasColumnName("VALORREC");

            builder.Property(a => a.ValorContaReceberPrevisto)
                .HasColumnName("VALORCRPREVISTO");

        builder.Property(a => a.Observacao)
           .HasColumnName("OBSERVACAO")
            .HasColumnType("varchar")
            .HasMaxLength(254);

        builder.Property(a => a.Contabilizado)
           .HasColumnName("CTB")
            .HasColumnType("char")
            .HasMaxLength(1);

        // A plain scalar column; no relationship is configured for it or for IdFonteReceita.
        builder.Property(a => a.OidApuracaoContabilFechamentoCaixa)
           .HasColumnName("RAPURACAOCONTABILFCXA");

        builder.Property(a => a.IdFonteReceita)
                    .HasColumnName("IDFONTERECEITA");
    }
}
