/*
 * Maps PromocaoPlano onto PROMOCAOPLANO, keyed by Oid. Each row is linked to one FormaDePagamento
 * through OidPlanoPagamento and to one TipoDocumento through OidTipoDocumento. AplicaTaxaPadrao is
 * stored as a number.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Enterprise.Models.Configuration;

public class PromocaoPlanoConfiguration : IEntityTypeConfiguration<PromocaoPlano>
{
    public void Configure(EntityTypeBuilder<PromocaoPlano> builder)
    {
        builder.ToTable("PROMOCAOPLANO").HasKey(i => i.Oid);

        builder.Property(i => i.Oid).HasColumnName("OID");
        builder.Property(i => i.OidPlanoPagamento).HasColumnName("RPLANODEPAGAMENTO");
        builder.Property(i => i.OidPromocao).HasColumnName("RPROMOCAO");
        builder.Property(i => i.OidTipoDocumento).HasColumnName("RTIPODOC");
        builder.Property(i => i.NumeroParcelas).HasColumnName("NUMEROPARCELAS");
        builder.Property(i => i.CarenciaMaxima).HasColumnName("CARENCIAMAXIMA");
        builder.Property(i => i.CondicaoParcela).HasColumnName("CONDICAOPARCELA");
        builder.Property(i => i.CondicaoCarencia).HasColumnName("CONDICAOCARENCIA");
        builder.Property(i => i.Entrada).HasColumnName("ENTRADA");
        // The flag lives in a nullable decimal column. true is written as 1 and false as 0. On
        // read, 0 gives false, and any other value, such as 0.5, gives true.
        builder.Property(d => d.AplicaTaxaPadrao).HasColumnName("APLICATAXAPADRAO")
            .HasConversion<decimal?>(
                writeValue => writeValue == true ? 1m : 0m,
                readValue => (readValue ?? 0m) != 0m
            );

        // With WithMany() left empty, FormaDePagamento and TipoDocumento hold no collection of
        // plans.
        builder.HasOne(e => e.FormaDePagamento)
            .WithMany()
            .HasForeignKey(e => e.OidPlanoPagamento);

        builder.HasOne(e => e.TipoDocumento)
            .WithMany()
            .HasForeignKey(e => e.OidTipoDocumento);
    }
}
