/*
 * Maps the log entity for online average-cost recalculation onto the LOG_RECALCULO_CMEDIO_ONLINE
 * table for EF Core, which calls Configure once while building the model. Each property gets a
 * column name, and a few also get a type, a precision or a value converter that translates between
 * the entity's CLR type and its stored form.
 */
using System;
using Enterprise.Models;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Enterprise.ModelsConfiguration;

public class LogRecalculoCustoMedioOnlineConfiguration : IEntityTypeConfiguration<LogRecalculoCustoMedioOnline>
{
    public void Configure(EntityTypeBuilder<LogRecalculoCustoMedioOnline> builder)
    {
        builder.ToTable("LOG_RECALCULO_CMEDIO_ONLINE").HasKey(d => new
        {
            d.Id
        });

        builder.Property(d => d.Id).HasColumnName("ID");

        builder.Property(d => d.CodigoFilial).HasColumnName("FILIAL").HasColumnType("varchar");

        builder.Property(d => d.NumeroOrdem).HasColumnName("NUMORD");

        builder.Property(d => d.NumeroNota).HasColumnName("NUMNOTA");
        
        builder.Property(d => d.Serie).HasColumnName("SERIE");

        builder.Property(d => d.OidFornecedor).HasColumnName("CODFOR");

        builder.Property(d => d.Data).HasColumnName("DATA");

        builder.Property(d => d.CriadoEm).HasColumnName("CriadoEm");

        builder.Property(d => d.AtualizadoEm).HasColumnName("AlteradoEm");

        builder.Property(d => d.CodigoProduto).HasColumnName("CodPro").HasColumnType("varchar");

        // Precision 15 with scale 3 allows 12 digits before the decimal point and 3 after; the
        // cost column below, at 17 and 5, also allows 12 integer digits but keeps 5 decimals.
        builder.Property(d => d.QuantidadeProduto).HasColumnName("QUANT").HasPrecision(15, 3);

        builder.Property(d => d.CustoDaEntrada).HasColumnName("CUSTOATU").HasPrecision(17, 5);

        builder.Property(d => d.Tipo).HasColumnName("TIPO");

        builder.Property(d => d.ChaveNFe).HasColumnName("CHAVENFE");

        builder.Property(d => d.DataHoraProcessamentoCustoMedio).HasColumnName("DATAHORA_CUSTO");

        builder.Property(d => d.Historico).HasColumnName("Historico").HasMaxLength(5000).IsUnicode(false);
        
        builder.Property(d => d.UsuarioOid).HasColumnName("Usuario");
        
        // A null recalculation type stays null in both directions; otherwise the int is stored as
        // a decimal and read back through Convert.ToInt32, so a stored 4 returns as 4.
        builder.Property(d => d.TipoRecalculo).HasConversion(to => to.HasValue ? (decimal?)Convert.ToDecimal(to) : null, from => from.HasValue ? (int?)Convert.ToInt32(from) : null).HasColumnName("RECALCULO");
        
        // Writes true as 1 and false as 0; on read, only a stored 1 becomes true and any other
        // byte becomes false.
        builder.Property(d => d.InclusaoManual).HasConversion(to => (byte)(to ? 1 : 0), from => from == 1).HasColumnName("Inclusao_Manual");
        
        // The relationship is required and has no inverse navigation on the product side.
        builder.HasOne(d => d.Produto).WithMany().HasForeignKey(d => d.CodigoProduto).IsRequired(true);
    }
}
