/*
 * Maps ContaContabil onto the CONTACONTABIL table. Many numeric columns are stored as double, so
 * value converters turn them into int?, bool? or enums when read and widen them back when written.
 * R-prefixed columns hold Oids of related records. Oid is mapped as never generated, and the text
 * columns are non-Unicode with at most 254 characters.
 */
using Enterprise.Models;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Enterprise.ModelsConfiguration;

public class ContaContabilConfiguration : IEntityTypeConfiguration<ContaContabil>
{
    public void Configure(EntityTypeBuilder<ContaContabil> builder)
    {
        builder.ToTable("CONTACONTABIL");
        builder.Property(p => p.MetodoTraducaoOid).HasColumnName("RMETODOTRADUCAO");
        builder.Property(p => p.ContaGanhoPerdaOid).HasColumnName("RCONTAGANHOPERDA");
        builder.Property(p => p.ContaFasbOid).HasColumnName("RCONTAFASB");
        builder.Property(p => p.AtributoOid).HasColumnName("RATRIBUTO");
        builder.Property(p => p.SubordinadaOid).HasColumnName("RSUBORDINADA");
        builder.Property(p => p.PlanoContasOid).HasColumnName("RPLANODECONTAS");
        builder.Property(p => p.HistoricoDebitoOid).HasColumnName("RHISTORICODEBITO");
        builder.Property(p => p.HistoricoCreditoOid).HasColumnName("RHISTORICOCREDITO");
        // Non-Unicode column limited to 254 characters.
        builder.Property(p => p.HierarquiaMascara)
               .HasColumnName("HIERARQUIAMASCARA")
               .IsUnicode(false)
               .HasMaxLength(254);
        // Writing maps true to 1, false to 0 and null to null. Reading makes any non-null value
        // other than exactly 1, such as 0, 2 or 0.5, into false.
        builder.Property(p => p.AceitaLancamentoManual)
               .HasColumnName("LANCAMENTOMANUAL")
               .HasConversion(to => (double?)(to.HasValue ? (to.Value ? 1 : 0) : null),
                from => from.HasValue ? from == 1 : null);
        // Reading casts the double straight to the enum, which drops any fraction, so a stored 3.7
        // becomes the member with value 3.
        builder.Property(p => p.GrupoPrincipalOid)
               .HasColumnName("GRUPOPRINCIPAL")
               .HasConversion(to => (double?)to,
                from => (TipoContaContabil?)from);

        // The int is widened to double on write. On read the fraction is cut off, so 2.9 comes
        // back as 2.
        builder.Property(p => p.Nivel)
               .HasColumnName("NIVEL")
               .HasConversion(
                to => (double?)to,
                from => (int?)from);


        builder.Property(p => p.MaximoDivisoes)
               .HasColumnName("MAXIMODEDIVISOES")
               .HasConversion(
                to => (double?)to,
                from => (int?)from
               );

        // Uses the same 1/0/null rule as AceitaLancamentoManual: only a stored 1 reads as true.
        builder.Property(p => p.Analitica)
               .HasColumnName("ANALITICA")
               .HasConversion(
                to => (double?)(to.HasValue ? (to.Value ? 1 : 0) : null),
                from => from.HasValue ? from == 1 : null);

        builder.Property(p => p.UltimaPagina)
               .HasColumnName("ULTIMAPAGINA")
               .HasConversion(
                to => (double?)to,
                from => (int?)from);
        // Both period bounds are forced to the datetime column type.
        builder.Property(p => p.PeriodoFinal).HasColumnName("PERIODOFINAL").HasColumnType("datetime");
        builder.Property(p => p.PeriodoInicial).HasColumnName("PERIODOINICIAL").HasColumnType("datetime");
        builder.Property(p => p.ValidaSinal)
               .HasColumnName("VALIDASINAL")
               .HasConversion(
                to => (double?)to,
                from => (int?)from
               );

        // The provider type is given explicitly as double?. The first lambda's int? result widens
        // to double?, and reading truncates back to int?.
        builder.Property(p => p.NaturezaSaldo)
               .HasColumnName("NATUREZADOSALDO")
               .HasConversion<double?>(
                to => (int?)to,
                from => (int?)from
               );

        builder.Property(p => p.DigitoVerificador)
               .HasColumnName("DIGITOVERIFICADOR")
               .HasConversion<double?>(
                to => (int?)to,
                from => (int?)from
               );

        builder.Property(p => p.CodigoReduzido)
               .HasColumnName("CODIGOREDUZIDO")
               .IsUnicode(false)
               .HasMaxLength(254)
               ;

        builder.Property(p => p.HierarquiaNumero)
               .HasColumnName("HIERARQUIANUMERO")
               .IsUnicode(false)
               .HasMaxLength(254);

        // The application supplies Oid, and EF Core never expects the database to generate it.
        builder.Property(p => p.Oid)
               .HasColumnName("OID")
               .ValueGeneratedNever();

        // The property is non-nullable, so EF Core omits the column on insert when the value is
        // the enum's CLR default, its zero value, and lets the database default apply. Values are
        // stored as their int.
        builder.Property(p => p.NaturezaSpedOid)
               .HasColumnName("RNATUREZASPED")
               .HasDefaultValue(NaturezaContaContabilSped.Outras) // o enum não tem "N": Outras é a natureza genérica
               .HasConversion(
                to => (int)to,
                from => (NaturezaContaContabilSped)from
               );
    }
}
