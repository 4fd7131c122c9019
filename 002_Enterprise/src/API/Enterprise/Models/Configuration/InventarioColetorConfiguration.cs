/*
 * Maps InventarioColetor rows for EF Core, keyed by five columns together rather than by a single
 * id, and renames properties to the table's abbreviated column names. Its four flag properties are
 * stored as decimal 1 or 0 through value converters, so every read and write of them passes
 * through those conversions.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Enterprise.Models.Configuration;

public class InventarioColetorConfiguration : IEntityTypeConfiguration<InventarioColetor>
{
    public void Configure(EntityTypeBuilder<InventarioColetor> builder)
    {
        // The second argument is the schema, so the table resolves as
        // InventarioColetor.InventarioColetor. Each combination of the five key values identifies
        // one row, and none of them may be null.
        builder.ToTable(nameof(InventarioColetor),
                "InventarioColetor")
            .HasKey(i => new { i.Leitura, i.CodigoFilial, i.DescricaoLocalFisico, i.CodigoProduto, i.LoteInterno });

        builder.Property(i => i.CodigoFilial)
            .HasColumnName("FILIAL")
            .HasColumnType("varchar");

        builder.Property(i => i.DescricaoLocalFisico)
            .HasColumnName("DescrLocalFisico");

        builder.Property(i => i.CodigoProduto)
            .HasColumnName("CodPro")
            .HasColumnType("varchar");

        builder.Property(i => i.Quantidade)
            .HasColumnName("Quant");

        builder.Property(i => i.DataHoraEnvio)
            .HasColumnName("DataHoraEnvio");
        builder.Property(i => i.DataHoraRetorno)
            .HasColumnName("DataHoraRetorno");
        builder.Property(i => i.NumeroOrdem)
            .HasColumnName("NumOrd");
        builder.Property(i => i.OidUsuario)
            .HasColumnName("OidUsuario");

        builder.Property(i => i.QuantidadeRetorno)
            .HasColumnName("QUANTIDADERETORNO");
        builder.Property(i => i.Lote)
            .HasColumnName("LOTE");
        builder.Property(i => i.LoteInterno)
            .HasColumnName("LOTEINTERNO");
        builder.Property(i => i.NumeroInventario)
            .HasColumnName("NUMEROINVENTARIO");

        // Leitura is part of the key, so the key compares its converted decimal. Any non-zero
        // stored value reads back as true; for example, 2 becomes true and is written back as 1.
        builder.Property(d => d.Leitura).HasConversion(
            v => v ? 1M : 0M,
            v => v != 0m).HasColumnName("Leitura");

        // Writing compares with true, so any value other than true is stored as 0.
        builder.Property(d => d.ContagemEncerrada).HasConversion(
            v => v == true ? 1M : 0M,
            v => v != 0m).HasColumnName("ContagemEncerrada");

        builder.Property(d => d.Status).HasConversion(
            v => v == true ? 1M : 0M,
            v => v != 0m).HasColumnName("Status");

        builder.Property(d => d.itemNaoContado).HasConversion(
            v => v == true ? 1M : 0M,
            v => v != 0m).HasColumnName("itemNaoContado");
    }
}
