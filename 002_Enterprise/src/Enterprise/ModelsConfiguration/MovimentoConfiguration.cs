/*
 * Maps the Movimento entity onto the Movimento table for Entity Framework Core. It gives each
 * property its column name and sets text widths and the datetime type. The R-prefixed reference
 * columns are held as plain id properties, and no relationships are set for them here.
 */
using Enterprise.Models;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;


namespace Enterprise.ModelsConfiguration
{
    public class MovimentoConfiguration : IEntityTypeConfiguration<Movimento>
    {
        public void Configure(EntityTypeBuilder<Movimento> builder)
        {

            builder.ToTable("Movimento");

            // ValueGeneratedNever means the application must assign Oid before inserting a row,
            // since neither EF Core nor the database supplies it.
            builder.Property(e => e.Oid)
                .HasColumnName("Oid")
                .ValueGeneratedNever();

            // Arquivo and NomeExterno are non-Unicode text of at most 254 characters.
            builder.Property(e => e.Arquivo)
                .HasColumnName("Arquivo")
                .HasMaxLength(254)
                .IsUnicode(false);

            builder.Property(e => e.Contabilizado)
                .HasColumnName("Contabilizado");

            builder.Property(e => e.Data)
                .HasColumnName("Data")
                .HasColumnType("datetime");

            builder.Property(e => e.NomeExterno)
                .HasColumnName("NomeExterno")
                .HasMaxLength(254)
                .IsUnicode(false);

            builder.Property(e => e.AtoFinanceiroOid)
                .HasColumnName("RAtoFinanceiro");

            builder.Property(e => e.GrupoOid)
                .HasColumnName("RGrupo");

            builder.Property(e => e.PlanoContasOid)
                .HasColumnName("RPlanoDeContas");

            builder.Property(e => e.TwNumOrdNfe)
                .HasColumnName("TwNumOrdNfe");

            builder.Property(e => e.TwNumOrdNfs)
                .HasColumnName("TwNumOrdNfs");

        }
    }
}
