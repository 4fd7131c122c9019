/*
 * Maps lot movements onto table SaidaLote with a seven-part composite key. The mapping links each
 * row to its branch and to its product lot, and converts the updated flag to a decimal column.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Enterprise.Models.Configuration
{
    public class MovimentacaoLoteProdutoConfiguration : IEntityTypeConfiguration<MovimentacaoLoteProduto>
    {
        public void Configure(EntityTypeBuilder<MovimentacaoLoteProduto> builder)
        {
            // A row is identified only by all seven values together, so two rows that differ in
            // any one of them, such as ItemPedido, are distinct.
            builder.ToTable("SaidaLote")
                   .HasKey(d => new { d.CodigoFilial, d.NumeroOrdem, d.CodigoProduto, d.Item, d.LoteInterno, d.ItemPedido, d.CodigoDeposito });

            builder.Property(d => d.CodigoFilial)
                   .HasColumnName("FILIAL")
                   .HasColumnType("varchar");
            
            builder.Property(d => d.NumeroOrdem)
                    .HasColumnName("NumOrd");
            
            builder.Property(d => d.CodigoProduto)
                    .HasColumnName("CodPro")
                    .HasColumnType("varchar");
            
            builder.Property(d => d.LoteInterno)
                    .HasColumnName("LoteInterno");

            // Precision 13 with scale 3 leaves at most ten integer digits, so the largest value is
            // 9999999999.999.
            builder.Property(d => d.Quantidade)
                        .HasColumnName("Quant")
                        .HasPrecision(13, 3);
                        
            builder.Property(d => d.Item)
                        .HasColumnName("RItem");

            builder.Property(d => d.ItemPedido)
                        .HasColumnName("ItemPedido");

            builder.Property(d => d.CodigoDeposito)
                        .HasColumnName("Deposito");
            // true is written as 1 and false as 0. On read, any nonzero value, such as 1 or 2,
            // becomes true.
            builder.Property(d => d.Atualizado)
                        .HasColumnName("Atualizado")
                        .HasConversion<decimal?>(v => v == true ? 1m : 0m, v => (v ?? 0m) != 0m);

            // Id is not part of the key. EF Core expects the database to generate it on both
            // insert and update, and reads it back afterwards.
            builder.Property(d => d.Id)
                        .HasColumnName("Id")
                        .ValueGeneratedOnAddOrUpdate();
                
            // The branch is joined on CodigoFilial, which serves as both the principal key and the
            // foreign key.
            builder.HasOne(d => d.Filial)
                .WithMany()
                .HasPrincipalKey(d => d.CodigoFilial)
                .HasForeignKey(d => d.CodigoFilial);

            // The lot side is keyed on branch, product and internal lot together, which EF Core
            // sets up as an alternate key on the lot entity.
            builder.HasOne(d => d.LoteProduto)
                .WithMany()
                .HasPrincipalKey(d => new { d.CodigoFilial, d.CodigoProduto, d.LoteInterno });
        }
    }
}
