/*
 * Maps the PlanoDeContas entity to the PLANODECONTAS table for EF Core. Configure gives each
 * property its upper-case column name and converts the flag properties between C# booleans and
 * numeric columns. It only declares mapping metadata and never touches the database itself.
 */
using Enterprise.Models;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Enterprise.ModelsConfiguration
{
    public class PlanoDeContasConfiguration : IEntityTypeConfiguration<PlanoDeContas>
    {
        public void Configure(EntityTypeBuilder<PlanoDeContas> builder)
        {
            builder.ToTable("PLANODECONTAS");

            // The nullable flag is stored as a nullable double. true is written as 1 and false as
            // 0, and null stays null. On read, only exactly 1 becomes true, so a stored 2 or 0.5
            // reads as false.
            builder.Property(p => p.AtualizaSaldo)
                .HasColumnName("ATUALIZASALDO")
                .HasConversion(
                    to => (to.HasValue ? (double?)(to.Value ? 1 : 0) : null),
                    from => (from.HasValue ? (from.Value == 1 ? true : false) : null));

            builder.Property(p => p.CodigoAutomatico)
                .HasColumnName("CODIGOAUTOMATICO")
                .HasConversion(
                    to => (to.HasValue ? (double?)(to.Value ? 1 : 0) : null),
                    from => (from.HasValue ? (from.Value == 1 ? true : false) : null));

            // The column name does not follow the property name here: AcessoPorCodigoReduzido is
            // held in CODIGOREDUZIDO, and AcessoPorDigitoDeControle below is held in
            // DIGITODECONTROLE.
            builder.Property(p => p.AcessoPorCodigoReduzido)
                .HasColumnName("CODIGOREDUZIDO")
                .HasConversion(
                    to => (to.HasValue ? (double?)(to.Value ? 1 : 0) : null),
                    from => (from.HasValue ? (from.Value == 1 ? true : false) : null));

            builder.Property(p => p.AcessoPorDigitoDeControle)
                .HasColumnName("DIGITODECONTROLE")
                .HasConversion(
                    to => (to.HasValue ? (double?)(to.Value ? 1 : 0) : null),
                    from => (from.HasValue ? (from.Value == 1 ? true : false) : null));

            // Up to 254 characters in a non-Unicode column, so characters outside the column's
            // code page cannot be stored as typed.
            builder.Property(p => p.EstruturaPadrao)
                .HasColumnName("ESTRUTURAPADRAO")
                .HasMaxLength(254)
                .IsUnicode(false);

            // Unlike the flags above, Integravel is a non-nullable bool stored as an int, 1 or 0.
            // When read back, any value other than 1 becomes false.
            builder.Property(p => p.Integravel)
                .HasColumnName("INTEGRAVEL")
                .HasConversion(
                    to => (to ? 1 : 0),
                    from => (from == 1 ? true : false));

            // An explicit datetime column type, so the period dates use that SQL type rather than
            // the provider's default for DateTime.
            builder.Property(p => p.PeriodoFinal)
                .HasColumnName("PERIODOFINAL")
                .HasColumnType("datetime");

            builder.Property(p => p.PeriodoInicial)
                .HasColumnName("PERIODOINICIAL")
                .HasColumnType("datetime");

            // These reference columns carry an R prefix that their properties drop.
            builder.Property(p => p.EquivalenteOid)
                .HasColumnName("REQUIVALENTE");

            builder.Property(p => p.MoedaOid)
                .HasColumnName("RMOEDA");

            builder.Property(p => p.PessoaJuridicaOid)
                .HasColumnName("RPESSOAJURIDICA");
        }
    }
}
