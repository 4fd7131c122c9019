/*
 * Maps VendaRegistradaCaixa to the VENDASSCAD table for Entity Framework Core, binding each
 * property to its abbreviated column and marking text columns as varchar. NumeroOrdem (NumOrd) is
 * the primary key. The Pedido navigation is resolved through the NumeroPedido foreign key.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Enterprise.Models.Configuration
{
    /// <summary>
    /// Configuração da classe <see cref="Models.VendaRegistradaCaixa"/>.
    /// </summary>
    public class VendaRegistradaCaixaConfiguration : IEntityTypeConfiguration<VendaRegistradaCaixa>
    {
        public void Configure(EntityTypeBuilder<VendaRegistradaCaixa> builder)
        {
            builder
                .ToTable("VENDASSCAD")
                .HasKey(a => a.NumeroOrdem);

            builder.Property(a => a.NumeroOrdem)
                .HasColumnName("NumOrd");

            builder.Property(a => a.NumeroPedido)
                .HasColumnName("NumPed");

            builder.Property(a => a.OidDocumentoOrigem)
                .HasColumnName("OidDocDeOrigem");

            // The explicit varchar type overrides the provider's default string column type, so
            // generated SQL and parameters match the existing column.
            builder.Property(a => a.CodigoFilial)
                .HasColumnName("Filial")
                .HasColumnType("varchar");

            // OidCaixa lives in a column named LocalPorta, and raw SQL against this table must use
            // that name.
            builder.Property(a => a.OidCaixa)
                .HasColumnName("LocalPorta");

            builder.Property(a => a.DataVenda)
                .HasColumnName("DtVen");

            builder.Property(a => a.UsuarioVenda)
                .HasColumnName("UsuVen")
                .HasColumnType("varchar");

            builder.Property(a => a.TotalVenda)
                .HasColumnName("TotVen");

            builder.Property(a => a.Receber)
                .HasColumnName("Receber")
                .HasColumnType("varchar");

            builder.Property(a => a.OidCondicaoPagamentoPosterior)
                .HasColumnName("CondPagPosterior");

            builder.Property(a => a.Situacao)
                .HasColumnName("situacao")
                .HasColumnType("varchar");

            builder.Property(a => a.FreteOrcamento)
                .HasColumnName("freteorc");

            builder.Property(a => a.NumeroFrete)
                .HasColumnName("numfrete");

            builder.Property(a => a.IdFonteReceita)
                .HasColumnName("IdFonteReceita");

            // WithMany() with no argument declares the relationship without adding a collection on
            // the pedido side. Whether EF treats the link as required follows from the nullability
            // of NumeroPedido's CLR type.
            builder
                .HasOne(e => e.Pedido)
                .WithMany()
                .HasForeignKey(e => e.NumeroPedido);
        }
    }
}
