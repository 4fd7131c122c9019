/*
 * Maps Pesquisa to table PESQUISA for Entity Framework Core, keyed by Oid. Configure binds each
 * property to its column, fixes the precision of the five value columns and converts the two
 * Simples flags to integers. It also links each row to Fornecedor, Unidade and FormaDePagar
 * through their Oid properties.
 */
using Enterprise.Models;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;

namespace Enterprise.ModelsConfiguration
{
    public class PesquisaConfiguration : IEntityTypeConfiguration<Pesquisa>
    {
        public void Configure(EntityTypeBuilder<Pesquisa> builder)
        {
            builder.ToTable("PESQUISA")
                .HasKey(p => p.Oid);

            builder.Property(p => p.Oid)
                .HasColumnName("OID");
            builder.Property(p => p.CodigoExterno)
                .HasColumnName("CODIGOEXTERNO");
            builder.Property(p => p.CriadoEm)
                .HasColumnName("CRIADOEM");
            builder.Property(p => p.FornecedorOid)
                .HasColumnName("RFORNECEDOR");
            builder.Property(p => p.UnidadeOid)
                .HasColumnName("RUNIDADE");
            builder.Property(p => p.FormaDePagarOid)
                .HasColumnName("RFORMADEPAGAR");
            builder.Property(p => p.CodigoFilial)
                .HasColumnName("FILIAL")
                .HasColumnType("varchar");
            // Precision 20 with scale 5 leaves 15 digits before the point and 5 after, so
            // 12.345678 keeps only five decimals. The next four value columns use the same
            // setting.
            builder.Property(p => p.ValorFornecedor)
                .HasColumnName("VALORFORNECEDOR")
                .HasPrecision(20, 5);
            builder.Property(p => p.ValorCompra)
                .HasColumnName("VALORCOMPRA")
                .HasPrecision(20, 5);
            builder.Property(p => p.ValorCusto)
                .HasColumnName("VALORCUSTO")
                .HasPrecision(20, 5);
            builder.Property(p => p.ValorMargemZero)
                .HasColumnName("VALORMARGEMZERO")
                .HasPrecision(20, 5);
            builder.Property(p => p.ValorVenda)
                .HasColumnName("VALORVENDA")
                .HasPrecision(20, 5);
            // The column is a nullable int. True is written as 1 and false as 0. On read, an empty
            // column gives null, 1 gives true and any other number gives false.
            // TransportadorSimplesNacional below is mapped the same way.
            builder.Property(p => p.FornecedorSimplesNacional)
                .HasColumnName("FornecedorSimples")
                .HasConversion<int?>(v => v.HasValue && v.Value ? 1 : 0,
                               v => v.HasValue ? v == 1 : null);
            builder.Property(p => p.TransportadorSimplesNacional)
                .HasColumnName("TransportadorSimples")
                .HasConversion<int?>(v => v.HasValue && v.Value ? 1 : 0,
                               v => v.HasValue ? v == 1 : null);


            // WithMany() without an argument leaves Fornecedor with no collection pointing back,
            // and FornecedorOid is the foreign key. The next two lines link Unidade and
            // FormaDePagar the same way.
            builder.HasOne(e => e.Fornecedor).WithMany().HasForeignKey(e => e.FornecedorOid);
            builder.HasOne(e => e.Unidade).WithMany().HasForeignKey(e => e.UnidadeOid);
            builder.HasOne(e => e.FormaDePagar).WithMany().HasForeignKey(e => e.FormaDePagarOid);
        }
    }
}
