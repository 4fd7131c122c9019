/*
 * Maps the budgeted item entity to the "ITEMORCADO" table, keyed by Oid. Properties are renamed to
 * upper-case columns, with the references to related records using an R prefix. Two text columns
 * are typed as varchar, and the quantity and money columns get explicit precisions.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Enterprise.Models.Configuration
{
    public class ItemOrcadoConfiguration : IEntityTypeConfiguration<ItemOrcado>
    {
        public void Configure(EntityTypeBuilder<ItemOrcado> builder)
        {
            builder.ToTable("ITEMORCADO").HasKey(c => c.Oid);
            builder.Property(c => c.Unidade).HasColumnName("RUNIDADE");
            builder.Property(c => c.Categoria).HasColumnName("RCATEGORIA");
            builder.Property(c => c.Insumo).HasColumnName("RINSUMO");
            builder.Property(c => c.RItemOrcado).HasColumnName("RITEMORCADO");
            builder.Property(c => c.OrcamentoProjeto).HasColumnName("RORCAMENTOPROJETO");
            builder.Property(c => c.Fornecedor).HasColumnName("RFORNECEDOR");
            builder.Property(c => c.Pesquisa).HasColumnName("RPESQUISA");
            // The type is "varchar" with no length, so the column size is left to the database.
            builder.Property(c => c.Nome).HasColumnName("NOME").HasColumnType("varchar");
            builder.Property(c => c.Codigo).HasColumnName("CODIGO");
            builder.Property(c => c.Observacao).HasColumnName("Observacao").HasColumnType("varchar");
            // Quantity keeps three decimal places, while the cost and sale columns below keep two.
            builder.Property(c => c.Quantidade).HasColumnName("QUANTIDADE").HasPrecision(18, 3);
            builder.Property(c => c.Ordem).HasColumnName("ORDEM");
            builder.Property(c => c.CustoSugerido).HasColumnName("CUSTOSUGERIDO").HasPrecision(18, 2);
            builder.Property(c => c.Custo).HasColumnName("CUSTO").HasPrecision(18, 2);
            // CustoDireto gets no precision here, unlike the other cost columns, so it uses the
            // provider's default mapping.
            builder.Property(c => c.CustoDireto).HasColumnName("CUSTODIRETO");
            builder.Property(c => c.VendaSugerida).HasColumnName("VENDASUGERIDA").HasPrecision(18, 2);
            builder.Property(c => c.VendaFinal).HasColumnName("VENDAFINAL").HasPrecision(18, 2);
            builder.Property(c => c.FornecedorOBR).HasColumnName("FORNECEDOROBR");
            builder.Property(c => c.Oid).HasColumnName("OID");
            builder.Property(c => c.Coletar).HasColumnName("COLETAR");
        }
    }
}
