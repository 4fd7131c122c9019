/*
 * Maps Roteiro onto the TABROTECAD table keyed by Codigo, holding a route's description, freight
 * amounts and percentage, minimum sale value, transshipment branch and an out-of-route flag stored
 * as an integer.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Enterprise.Models.Configuration
{
    public class RoteiroConfiguration : IEntityTypeConfiguration<Roteiro>
    {
        public void Configure(EntityTypeBuilder<Roteiro> builder)
        {
            builder.ToTable("TABROTECAD")
                .HasKey(r => r.Codigo);

            builder.Property(d => d.Codigo).HasColumnName("CODROTE");
            builder.Property(d => d.Descricao).HasColumnName("DESCROT");
            // Precision 15 with scale 2 allows thirteen integer digits and two decimals, for
            // example 1234567890123.45; the three value columns share this.
            builder.Property(d => d.ValorFreteCobrar)
                .HasColumnName("VALFRETECOBRAR")
                .HasPrecision(15, 2);
            builder.Property(d => d.ValorFretePagar)
                .HasColumnName("VALFRETEPAGAR")
                .HasPrecision(15, 2);
            builder.Property(d => d.ValorMinimoVenda)
                .HasColumnName("VALMINIMOVENDA")
                .HasPrecision(15, 2);
            // Precision 5 and scale 2 cap the percentage at 999.99.
            builder.Property(d => d.PercentualFreteCobrar)
                .HasColumnName("PERCFRETECOBRAR")
                .HasPrecision(5, 2);
            builder.Property(d => d.CodigoFilialTransbordo).HasColumnName("FILIALTRANSBORDO");
            // Stored as 1 for true and 0 for false; reading any nonzero value yields true.
            builder.Property(d => d.ForaDeRota)
                .HasConversion(
                    v => v == true ? 1 : 0, //To database 
                    v => v != 0) //From database
                .HasColumnName("FORAROTA");

        }
    }
}
