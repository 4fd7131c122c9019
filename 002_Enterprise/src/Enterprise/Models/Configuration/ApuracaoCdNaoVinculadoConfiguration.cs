/*
 * Maps ApuracaoCdNaoVinculado for EF Core: Configure gets the entity builder and sets the table,
 * the Id key, column names, varchar types and decimal precision.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Enterprise.Models.Configuration
{
    // Tabela e colunas com os nomes dos campos que o FoxPro envia (GravarApuracaoCdNaoVinculadoInput).
    public class ApuracaoCdNaoVinculadoConfiguration : IEntityTypeConfiguration<ApuracaoCdNaoVinculado>
    {
        public void Configure(EntityTypeBuilder<ApuracaoCdNaoVinculado> builder)
        {
            builder.ToTable("ApuracaoCdNaoVinculado").HasKey(c => c.Id);

            // ValueGeneratedOnAdd leaves Id to the database on insert, so new rows need not set
            // it.
            builder.Property(c => c.Id).HasColumnName("Id").ValueGeneratedOnAdd();
            builder.Property(c => c.Filial).HasColumnName("Filial").HasColumnType("varchar");
            builder.Property(c => c.DataInicial).HasColumnName("DataInicial");
            builder.Property(c => c.DataFinal).HasColumnName("DataFinal");
            // Column names differ from property names here (CodigoProduto to CodPro); queries use
            // the property name and EF maps it to the column.
            builder.Property(c => c.CodigoProduto).HasColumnName("CodPro").HasColumnType("varchar");
            builder.Property(c => c.NumeroDeOrdemSaida).HasColumnName("NumOrdSaida");
            builder.Property(c => c.ItemSaida).HasColumnName("ItemSaida").HasColumnType("varchar");
            // Precision (18, 4) means 18 digits, 4 after the point, e.g. 12345678901234.5678.
            builder.Property(c => c.QuantidadeEstornoSaida).HasColumnName("QtdeEstornoSaida").HasPrecision(18, 4);
            builder.Property(c => c.NumeroDeOrdemEntrada).HasColumnName("NumOrdEntrada");
            builder.Property(c => c.ItemEntrada).HasColumnName("ItemEntrada").HasColumnType("varchar");
            builder.Property(c => c.QuantidadeEstornoEntrada).HasColumnName("QtdeEstornoEntrada").HasPrecision(18, 4);
            // The credit amount keeps two decimal places, while the quantities keep four.
            builder.Property(c => c.EstornoCredito).HasColumnName("EstornoCredito").HasPrecision(18, 2);
        }
    }
}
