/*
 * Maps the dated detail rows of a tax classification onto CLASSTRIB_DETALHE, which hold CBS and
 * IBS rate reductions together with a validity window, keyed by a surrogate ID.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Enterprise.Models.Configuration
{
    public class ClassificacaoTributariaDetalheConfiguration : IEntityTypeConfiguration<ClassificacaoTributariaDetalhe>
    {
        public void Configure(EntityTypeBuilder<ClassificacaoTributariaDetalhe> builder)
        {
            builder
                .ToTable("CLASSTRIB_DETALHE")
                .HasKey(a => a.Id);

            builder.Property(a => a.Id)
                .HasColumnName("ID");

            // This column has the same name as the key of CBSIBS_CLASSTRIB and is limited to 6
            // characters; since the key here is ID, the same code can repeat across several detail
            // rows.
            builder.Property(a => a.Codigo)
                .HasColumnName("cCLASSTRIB")
                .HasMaxLength(6);

            // Decimal(7,4) keeps four decimal places and up to three integer digits, for example
            // 60.0000, with 999.9999 at most.
            builder.Property(a => a.PercentualReducaoCBS)
                .HasColumnName("pRedAliqCBS")
                .HasColumnType("Decimal(7,4)");

            builder.Property(a => a.PercentualReducaoIBS)
                .HasColumnName("pRedAliqIBS")
                .HasColumnType("Decimal(7,4)");

            builder.Property(a => a.DataInicioVigencia)
                .HasColumnName("DtInicioVigencia")
                .HasColumnType("DateTime");

            builder.Property(a => a.DataFimVigencia)
                .HasColumnName("DtFimVigencia")
                .HasColumnType("DateTime");

            builder.Property(a => a.AtualizadoEm)
                .HasColumnName("AtualizadoEm")
                .HasColumnType("DateTime");

            builder.Property(a => a.AtualizadoPor)
                .HasColumnName("AtualizadoPor");
        }
    }
}
