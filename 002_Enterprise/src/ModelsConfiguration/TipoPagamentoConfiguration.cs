/*
 * Maps TipoPagamento to the TipoPagamento table keyed by Id.
 */
using Enterprise.Models;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Enterprise.ModelsConfiguration
{
    public class TipoPagamentoConfiguration : IEntityTypeConfiguration<TipoPagamento>
    {
        public void Configure(EntityTypeBuilder<TipoPagamento> builder)
        {

            builder.ToTable("TipoPagamento")
                .HasKey(t => t.Id);

            // ValueGeneratedOnAdd makes EF leave Id for the database to produce on insert and read
            // the generated value back.
            builder.Property(t => t.Id)
                .HasColumnName("ID")
                .ValueGeneratedOnAdd();

            // A fixed two-character code. The description below goes in a column that shares the
            // table's name, TipoPagamento.
            builder.Property(t => t.TPag)
                .HasColumnName("tPag")
                .HasColumnType("char(2)")
                .IsUnicode(false);

            builder.Property(t => t.Descricao)
                .HasColumnName("TipoPagamento")
                .HasColumnType("varchar(254)");
        }
    }



}
