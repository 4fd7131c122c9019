/*
 * Maps the tax classification entity onto the CBSIBS_CLASSTRIB table in Entity Framework Core,
 * keyed by its code, with each indicator flag stored as a byte column alongside the name,
 * description and audit fields.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Enterprise.Models.Configuration
{
    public class ClassificacaoTributariaConfiguration : IEntityTypeConfiguration<ClassificacaoTributaria>
    {
        public void Configure(EntityTypeBuilder<ClassificacaoTributaria> builder)
        {
            // The code itself is the primary key, mapped to column cCLASSTRIB, so two entries
            // cannot share a code.
            builder
                .ToTable("CBSIBS_CLASSTRIB")
                .HasKey(c => c.Codigo);

            builder.Property(a => a.Codigo)
                .HasColumnName("cCLASSTRIB");

            builder.Property(a => a.CodigoSituacaoTributaria)
                .HasColumnName("CST");

            builder.Property(a => a.Descricao)
                .HasColumnName("Descricao");

            builder.Property(a => a.Nome)
                .HasColumnName("Nome");

            // HasConversion<byte> stores the indicator through EF Core's built-in conversion from
            // the property's type to byte: for a bool that means 0 or 1, for an enum its
            // underlying number. The same applies to every indicator below.
            builder.Property(a => a.IndicadorDeRedutorBC)
                .HasColumnName("ind_RedutorBC")
                .HasConversion<byte>();

            builder.Property(a => a.IndicadorDeGTribRegular)
                .HasColumnName("ind_gTribRegular")
                .HasConversion<byte>();

            builder.Property(a => a.IndicadorDeCredPres)
                .HasColumnName("ind_CredPres")
                .HasConversion<byte>();

            builder.Property(a => a.IndicadorDeMono)
                .HasColumnName("indMono")
                .HasConversion<byte>();

            builder.Property(a => a.IndicadorDeMonoReten)
                .HasColumnName("indMonoReten")
                .HasConversion<byte>();

            builder.Property(a => a.IndicadorDeMonoRet)
                .HasColumnName("indMonoRet")
                .HasConversion<byte>();

            builder.Property(a => a.IndicadorDeMonoDif)
                .HasColumnName("indMonoDif")
                .HasConversion<byte>();

            builder.Property(a => a.IndicadorDeEstornoCredito)
                .HasColumnName("ind_gEstornoCred")
                .HasConversion<byte>();

            // Audit columns hold when and by whom the row was last updated.
            builder.Property(a => a.AtualizadoEm).HasColumnName("AtualizadoEm");
            builder.Property(a => a.AtualizadoPor).HasColumnName("AtualizadoPor");
        }
    }
}
