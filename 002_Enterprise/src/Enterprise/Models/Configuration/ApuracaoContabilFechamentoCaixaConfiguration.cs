/*
 * Maps the cash-closing accounting tally entity onto the ApuracaoCONTABILfcxa table, keyed by Oid,
 * renaming each property to its abbreviated legacy column and linking the tally to its detail
 * rows. EF Core calls Configure once while building the model, so a later line for the same
 * property refines the earlier one rather than adding a column.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using System;

namespace Enterprise.Models.Configuration
{
    public class ApuracaoContabilFechamentoCaixaConfiguration : IEntityTypeConfiguration<ApuracaoContabilFechamentoCaixa>
    {
        public void Configure(EntityTypeBuilder<ApuracaoContabilFechamentoCaixa> builder)
        {
            builder.ToTable("ApuracaoCONTABILfcxa").HasKey(c => c.Oid);

            builder.Property(c => c.Oid).HasColumnName("OID");
            builder.Property(c => c.Data).HasColumnName("Data");
            builder.Property(c => c.CodigoFilial).HasColumnName("Filial").HasColumnType("varchar");
            builder.Property(c => c.TipoValor).HasColumnName("TipoValor").HasColumnType("varchar");
            builder.Property(c => c.Documento).HasColumnName("DOCUMEN");
            builder.Property(c => c.TotalApuracao).HasColumnName("TOTALAPUR");
            builder.Property(c => c.TotalAbater).HasColumnName("TOTALABATER");
            builder.Property(c => c.TotalContabilizar).HasColumnName("TOTALCONTABILIZAR");
            builder.Property(c => c.ValorContaReceberPrevisto).HasColumnName("VALORCRPREVISTO");
            builder.Property(c => c.TpoOID).HasColumnName("rTpo");
            builder.Property(c => c.Caixa).HasColumnName("Caixa");
            builder.Property(c => c.DocumentoDeOrigemOid).HasColumnName("RDOCDEORIGEM");
            builder.Property(c => c.Documento).HasColumnName("DOCUMEN");

            // Re-declaring Data adds a database default: on insert, when Data still holds its CLR
            // default value, EF omits it and SQL Server fills in GETDATE().
            builder.Property(c => c.Data).HasColumnName("Data").HasDefaultValueSql("GETDATE()");

            builder.HasMany(apuracao => apuracao.Detalhes);
        }
    }

}
