/*
 * Maps the LogECF entity onto the LOGECF table, giving each property its column name and an
 * explicit SQL type instead of letting Entity Framework Core infer one.
 */
using Enterprise.Models;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;


namespace Enterprise.ModelsConfiguration {

    public class LogECFConfiguration : IEntityTypeConfiguration<LogECF> {
        public void Configure(EntityTypeBuilder<LogECF> builder) {
            // Oid is the single key; its OID column name and int type are set further down, which
            // works because builder calls add up regardless of order.
            builder.ToTable("LOGECF").HasKey(i => i.Oid);
            builder.Property(i => i.NumeroEcf).HasColumnName("NUMEROECF").HasColumnType("varchar");
            builder.Property(i => i.COO).HasColumnName("COO").HasColumnType("varchar");
            builder.Property(i => i.NumeroCupom).HasColumnName("NUMEROCUPOM").HasColumnType("varchar");
            builder.Property(i => i.Filial).HasColumnName("RFILIAL").HasColumnType("int");
            builder.Property(i => i.Caixa).HasColumnName("RCAIXA").HasColumnType("int");
            builder.Property(i => i.Data).HasColumnName("DATA").HasColumnType("datetime");
            builder.Property(i => i.TipoOperacao).HasColumnName("RTIPOOPERACAO").HasColumnType("int");
            builder.Property(i => i.OidOperacao).HasColumnName("OIDOPERACAO").HasColumnType("int");
            builder.Property(i => i.AtoFinanceiro).HasColumnName("ratofinanceiro").HasColumnType("int");
            builder.Property(i => i.NumeroPedidoTEF).HasColumnName("NUMPEDTEF").HasColumnType("int");
            builder.Property(i => i.OidSerialECF).HasColumnName("OIDSerialECF").HasColumnType("int");
            // As a lone integer key, EF Core by convention treats it as generated by the database
            // on insert unless configured otherwise.
            builder.Property(i => i.Oid).HasColumnName("OID").HasColumnType("int");
            builder.Property(i => i.GerouP2E2).HasColumnName("GEROUP2E2").HasColumnType("varchar");
            builder.Property(i => i.NumeroPedido).HasColumnName("NUMPED").HasColumnType("int");
        }
    }
}
