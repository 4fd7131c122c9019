/*
 * Maps CustoMedioPonderado onto the CUSTOMEDIO_PONDERADO table for EF Core. Each property gets the
 * table's upper-case column name, with Id as the single key.
 */
using Enterprise.Models;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Enterprise.ModelsConfiguration
{
    public class CustoMedioPonderadoConfiguration : IEntityTypeConfiguration<CustoMedioPonderado>
    {
        public void Configure(EntityTypeBuilder<CustoMedioPonderado> builder)
        {
            builder.ToTable("CUSTOMEDIO_PONDERADO")
                   .HasKey(p => p.Id);

            builder.Property(p => p.Id).HasColumnName("ID");
            // Filial, Mes, Ano and CodigoProduto are stored as varchar with no length, so the
            // database compares them as text.
            builder.Property(p => p.Filial).HasColumnName("FILIAL").HasColumnType("varchar");
            builder.Property(p => p.Mes).HasColumnName("MES").HasColumnType("varchar");
            builder.Property(p => p.Ano).HasColumnName("ANO").HasColumnType("varchar");
            builder.Property(p => p.CodigoProduto).HasColumnName("CODPRO").HasColumnType("varchar");
            builder.Property(p => p.Valor).HasColumnName("VALOR");
        }
    }
}
