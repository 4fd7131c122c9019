/*
 * Maps the product-to-account association entity onto the CtasAssCad table for use when building
 * the Entity Framework Core model, giving each property its column name and declaring a four-part
 * composite key.
 */
using Enterprise.Models;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Enterprise.Models.Configuration
{
    public class ContaAssociadaProdutoConfiguration : IEntityTypeConfiguration<ContaAssociadaProduto>
    {
        public void Configure(EntityTypeBuilder<ContaAssociadaProduto> builder)
        {
            // ContaContabilOid is left out of the key, so each combination of product, chart of
            // accounts, value source and TpO holds exactly one accounting account; a second row
            // with the same four values conflicts with the first.
            builder.ToTable("CtasAssCad")
                .HasKey(e => new {
                                   e.CodigoProduto,
                                   e.PlanoDeContasOid,
                                   e.FonteDoValorOid,
                                   e.TpO
                                 });

            builder.Property(e => e.CodigoProduto).HasColumnName("CodPro").HasColumnType("varchar");
            builder.Property(e => e.ContaContabilOid).HasColumnName("RCONTACONTABIL");
            builder.Property(e => e.FonteDoValorOid).HasColumnName("RFONTEDOVALOR");
            builder.Property(e => e.PlanoDeContasOid).HasColumnName("RPLANODECONTAS");
            builder.Property(e => e.TpO).HasColumnName("TPO");
        }
    }
}
