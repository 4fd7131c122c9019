/*
 * Maps TpoContabiliza to TPOCONTABILIZA with an application-assigned OID key, four plain columns
 * and R-prefixed reference columns. Only PlanoDeContasOid and TpoOid are also wired as
 * relationships, with navigations to PlanoDeContas and Tpo.
 */
using Enterprise.Models;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Enterprise.ModelsConfiguration
{
    public class TpoContabilizaConfiguration : IEntityTypeConfiguration<TpoContabiliza>
    {
        public void Configure(EntityTypeBuilder<TpoContabiliza> builder)
        {

            builder.ToTable("TPOCONTABILIZA");
            builder.HasKey(e => e.Oid);
            // EF never generates Oid, so each row's value must be set before insert.
            builder.Property(p => p.Oid).HasColumnName("OID").ValueGeneratedNever();
            builder.Property(p => p.ContaGerencial).HasColumnName("CONTAGERENCIAL");
            builder.Property(p => p.Desativado).HasColumnName("DESATIVADO");
            builder.Property(p => p.Grupo).HasColumnName("GRUPO");
            
            builder.Property(p => p.ContaACreditoOid).HasColumnName("RCONTAACREDITO");
            builder.Property(p => p.ContaADebitoOid).HasColumnName("RCONTAADEBITO");
            builder.Property(p => p.FilialOid).HasColumnName("RFILIAL");
            // FonteValorOid is cast to int when written and cast back to FonteValor when read, so
            // the column holds the integer value.
            builder.Property(p => p.FonteValorOid).HasColumnName("RFONTEDOVALOR")
                .HasConversion(to => (int)to, from=> (FonteValor)from);
            builder.Property(p => p.GrupoGerencialOid).HasColumnName("RGRUPOGERENCIAL");
            builder.Property(p => p.HistoricoCreditoOid).HasColumnName("RHISTORICOCREDITO");
            builder.Property(p => p.HistoricoDebitoOid).HasColumnName("RHISTORICODEBITO");
            builder.Property(p => p.PlanoDeContasOid).HasColumnName("RPLANODECONTAS");
            builder.Property(p => p.RateioASeguirOid).HasColumnName("RRATEIOASEGUIR");
            builder.Property(p => p.TpoOid).HasColumnName("RTPO");

            // Both relationships use WithMany() with no argument, so neither PlanoDeContas nor Tpo
            // is given a collection of TpoContabiliza rows here. The other R-prefixed columns get
            // no HasOne in this configuration.
            builder.HasOne(p => p.PlanoDeContas).WithMany().HasForeignKey(p => p.PlanoDeContasOid);
            builder.HasOne(p => p.Tpo).WithMany().HasForeignKey(p => p.TpoOid);
        }
    }
}
