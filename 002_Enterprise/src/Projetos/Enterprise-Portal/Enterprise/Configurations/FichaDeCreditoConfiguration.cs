/*
 * Maps the credit record to table FICHADECREDITO keyed by Oid, fixing column names, decimal
 * precision and how Oid and Ident are generated.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Enterprise.Models;

namespace Enterprise.Models.Configuration;
public class FichaDeCreditoConfiguration: IEntityTypeConfiguration<FichaDeCredito>
{
    public void Configure(EntityTypeBuilder<FichaDeCredito> builder)
    {
        builder.ToTable("FICHADECREDITO")
        .HasKey(a => a.Oid);
        
        // EF never generates this key, so the application must set Oid before adding a row;
        // otherwise the type's default value is sent.
        builder.Property(a => a.Oid)
        .HasColumnName("OID")
        .ValueGeneratedNever();

        builder.Property(a => a.Data)
        .HasColumnName("DATA");
        
        builder.Property(a => a.OidPessoa)
        .HasColumnName("RPESSOA");

        builder.Property(a => a.OidMoeda)
        .HasColumnName("RMOEDA");

        builder.Property(a => a.OidUsuario)
        .HasColumnName("RUSUARIO");

        builder.Property(a => a.DataRegistroLimiteDeCredito)
        .HasColumnName("LIMITEDATA");

        // Scale 2 keeps two decimal places; both monthly limits below match.
        builder.Property(a => a.LimiteDeCredito)
        .HasColumnName("LIMITEDECREDITO")
        .HasPrecision(18, 2);

        builder.Property(a => a.TipoDeCredito)
        .HasColumnName("TIPODECREDITO");

        builder.Property(a => a.Observacao)
        .HasColumnName("Observacao")
        .HasColumnType("varchar");

        builder.Property(a => a.LimiteMensal)
        .HasColumnName("LIMITEMENSAL")
        .HasPrecision(18, 2);

        builder.Property(a => a.LimiteContaCorrente)
        .HasColumnName("LIMITECONTACORRENTE")
        .HasPrecision(18, 2);

        // EF treats IDENT as set by the database on insert and update, sending no value and
        // reading the stored one back.
        builder.Property(a => a.Ident)
        .HasColumnName("IDENT")
        .ValueGeneratedOnAddOrUpdate();
    }
}
