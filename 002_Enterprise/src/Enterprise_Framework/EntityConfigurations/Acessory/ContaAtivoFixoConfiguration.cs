/*
 * Maps the ContaAtivoFixo entity onto the CONTAATIVOFIXO table for EF Core, keyed by Oid. The
 * application assigns each key, and the R-prefixed columns hold the Oids of related accounts. The
 * two type enums are stored as nullable integers.
 */
using Enterprise.Models;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Enterprise.ModelsConfiguration;

public class ContaAtivoFixoConfiguration : IEntityTypeConfiguration<ContaAtivoFixo>
{
    public void Configure(EntityTypeBuilder<ContaAtivoFixo> builder)
    {
        builder.ToTable("CONTAATIVOFIXO")
               .HasKey(e => e.Oid);    
        // ValueGeneratedNever means Oid must be set before the entity is saved, because EF Core
        // will not wait for the database to produce a key.
        builder.Property(p => p.Oid).HasColumnName("OID").ValueGeneratedNever();
        builder.Property(p => p.ContaContabilOid).HasColumnName("RCONTACONTABIL");
        builder.Property(p => p.ContaRealizacaoOid).HasColumnName("RCONTAREALIZACAO");
        builder.Property(p => p.ContaCorrecaoMonetariaOid).HasColumnName("RCONTACORRECAOMONETARIA");
        builder.Property(p => p.ContaReservaReavaliacaoOid).HasColumnName("RCONTARESERVAREAVALIACAO");
        builder.Property(p => p.ContaEspecialOid).HasColumnName("RCONTAESPECIAL");
        builder.Property(p => p.ContaContrapartidaBaixaOid).HasColumnName("RCONTACONTRAPARTIDABAIXA");
        builder.Property(p => p.ContaContrapartidaCmOid).HasColumnName("RCONTACONTRAPARTIDACM");
        builder.Property(p => p.ContaContrapartidaRealizacaoOid).HasColumnName("RCONTACONTRAPARTIDAREALIZACAO");
        // A nullable enum is cast to int? and back, so null stays null; a Tipo whose underlying
        // value is 2 is written as 2.
        builder.Property(p => p.Tipo).HasColumnName("TIPO").HasConversion(to => (int?)to,
         from => (TipoContaAtivoFixo?)from);
        builder.Property(p => p.TipoRealizacao).HasColumnName("TIPOREALIZACAO").HasConversion(
         to => (int?)to,
         from => (TipoRealizacaoContaAtivoFixo?)from
        );
        // No conversion is given, so EF Core uses its default mapping for the property's CLR type.
        builder.Property(p => p.TipoEspecial).HasColumnName("TIPOESPECIAL");
    }
} 
