/*
 * Maps ProdutoSemDisponibilidade to the ProdutoSemDisp table, keyed by Id. It holds product and
 * branch codes in short fixed-length columns and stores the availability flag as a one-letter
 * code.
 */
using Enterprise.Models;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Enterprise.ModelsConfiguration
{

    public class ProdutoSemDisponibilidadeConfiguration : IEntityTypeConfiguration<ProdutoSemDisponibilidade>
    {
        public void Configure(EntityTypeBuilder<ProdutoSemDisponibilidade> builder)
        {
            builder.ToTable("ProdutoSemDisp")
                .HasKey(p => p.Id);


            builder.Property(e => e.Id).HasColumnName("Id");
            // CodigoProduto is a fixed-length, non-Unicode column five characters wide.
            // CodigoFilial below is likewise two wide.
            builder.Property(e => e.CodigoProduto).HasColumnName("CodPro")
                .IsUnicode(false)
                .HasMaxLength(5)
                .IsFixedLength();

            builder.Property(e => e.CodigoFilial).HasColumnName("Filial")
                .IsUnicode(false)
                .HasMaxLength(2)
                .IsFixedLength();

            // The bool is written as "S" for true and "N" for false. On read, only an exact "S" is
            // true, so "N" or a lowercase "s" both read as false.
            builder.Property(e => e.VendaSemQuantidadeDisponivel).HasColumnName("SemDisp")
                .IsUnicode(false)
                .HasMaxLength(1)
                .IsFixedLength()
                    .HasConversion(
                    to => to ? "S" : "N",
                    from => from == "S");

            builder.Property(e => e.AtualizadoEm).HasColumnName("AtualizadoEm");

            builder.Property(e => e.AtualizadoPor).HasColumnName("AtualizadoPor");

        }
    }
}
