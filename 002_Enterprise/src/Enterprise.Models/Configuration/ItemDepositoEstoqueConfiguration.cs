/*
 * Maps ItemDepositoEstoque to the ItemDepEst table, with a key generated by the database and
 * fixed-precision decimal columns for the stock figures. Branch and product codes are mapped as
 * varchar.
 */
using Enterprise.Models;
using Microsoft.EntityFrameworkCore;


namespace Enterprise.Models.Configuration
{
    public class ItemDepositoEstoqueConfiguration : IEntityTypeConfiguration<ItemDepositoEstoque>
    {

        public void Configure(Microsoft.EntityFrameworkCore.Metadata.Builders.EntityTypeBuilder<ItemDepositoEstoque> builder)
        {
            builder.ToTable("ItemDepEst").HasKey(d => d.Id);
            // Id is left for the store to assign on insert, so new rows need no key set
            // beforehand.
            builder.Property(d => d.Id).ValueGeneratedOnAdd();
            builder.Property(d => d.Deposito).HasColumnName("Deposito");
            builder.Property(d => d.CodigoFilial).HasColumnType("varchar").HasColumnName("FILIAL");
            builder.Property(d => d.CodigoProduto).HasColumnType("varchar").HasColumnName("CodPro");
            // Precision (13, 3) leaves 10 digits before the decimal point and 3 after, so the
            // largest value is 9999999999.999.
            builder.Property(d => d.Quantidade).HasPrecision(13, 3).HasColumnName("Quant");
            // The entry price allows 12 integer digits at (15, 3), two more than the quantity and
            // balance columns.
            builder.Property(d => d.PrecoEntrada).HasPrecision(15, 3).HasColumnName("precoentr");
            builder.Property(d => d.EstoqueEstrategico).HasPrecision(13, 3).HasColumnName("estestrate");
            builder.Property(d => d.SaldoCusto).HasPrecision(13, 3).HasColumnName("saldocust");
            builder.Property(d => d.SaldoInicial).HasPrecision(13, 3).HasColumnName("saldoinic");
        }

    }
}
