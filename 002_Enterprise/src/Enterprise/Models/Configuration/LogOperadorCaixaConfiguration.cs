/*
 * Maps LogOperadorCaixa onto table LOGOPERADORCAIXA for Entity Framework Core, keyed by Item. It
 * only renames properties to their legacy column names and configures no relationships.
 */
using Enterprise.Models;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Enterprise.Models.Configuration
{
    public class LogOperadorCaixaConfiguration : IEntityTypeConfiguration<LogOperadorCaixa>
    {
        public void Configure(EntityTypeBuilder<LogOperadorCaixa> builder)
        {
            // Item alone identifies a row, so two log entries can never share an Item value. Its
            // column name ITEM is set below.
            builder.ToTable("LOGOPERADORCAIXA").HasKey(k => k.Item);

            builder.Property(a => a.CaixaOid).HasColumnName("CAIXA");
            builder.Property(a => a.CodigoGerente).HasColumnName("CODGERENTE");
            builder.Property(a => a.CodigoOperadorEntrada).HasColumnName("CODOPENT");
            builder.Property(a => a.CodigoOperadorSaida).HasColumnName("CODOPSAI");
            builder.Property(a => a.Data).HasColumnName("DATA");
            builder.Property(a => a.Item).HasColumnName("ITEM");
            builder.Property(a => a.Modulo).HasColumnName("MODULO");
        }
    }
}
