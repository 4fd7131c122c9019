/*
 * Maps ControleScriptInterno onto its table, with one row per NomeInterno that records a Versao
 * and an ExecutadoEm time.
 */
using Enterprise.Models;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Enterprise.ModelsConfiguration
{
    public class ControleScriptInternoConfiguration : IEntityTypeConfiguration<ControleScriptInterno>
    {
        public void Configure(EntityTypeBuilder<ControleScriptInterno> builder)
        {
            builder.ToTable("ControleScriptInterno");

            // NomeInterno is the primary key, so a second insert with the same name fails, and
            // varchar(50) limits the key's length.
            builder.HasKey(e => e.NomeInterno);

            builder.Property(e => e.NomeInterno).HasColumnName("NomeInterno").HasMaxLength(50).IsUnicode(false);

            builder.Property(e => e.Versao).HasColumnName("Versao");

            builder.Property(e => e.ExecutadoEm).HasColumnName("ExecutadoEm").HasColumnType("datetime");
        }
    }
}
