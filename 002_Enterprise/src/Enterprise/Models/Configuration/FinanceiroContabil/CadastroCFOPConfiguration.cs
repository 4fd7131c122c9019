/*
 * Maps CadastroCFOP to the CadaCfoCad table and names its key explicitly. The key property
 * CodigoCFOP, mapped to CFO, fits neither EF Core key naming convention (Id or CadastroCFOPId).
 * The other properties only receive column names.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Enterprise.Models.Configuration
{
    public class CadastroCFOPConfiguration : IEntityTypeConfiguration<CadastroCFOP>
    {
        public void Configure(EntityTypeBuilder<CadastroCFOP> builder)
        {
            // Settings
            builder.ToTable("CadaCfoCad").HasKey(i => i.CodigoCFOP);

            // Setting the Property/Column information.
            builder.Property(d => d.CodigoCFOP).HasColumnName("CFO");
            // None of these columns sets a column type or value conversion, so each one is stored
            // in the provider's default type for its property's CLR type.
            builder.Property(d => d.Descricao).HasColumnName("DESCCFO");
            builder.Property(d => d.Tipo).HasColumnName("TIPO");
            builder.Property(d => d.ApuraDiferencaICMS).HasColumnName("APURADIFE");
            builder.Property(d => d.PrestacaoServico).HasColumnName("PRESTSER");
            builder.Property(d => d.RecuperaIPI).HasColumnName("RECUPIPI");
            builder.Property(d => d.Classificacao).HasColumnName("RTIPO");
            builder.Property(d => d.TipoCreditoPISCOFINS).HasColumnName("TIPOCREDITOPISCOFINS");
            builder.Property(d => d.Bonificacao).HasColumnName("BONIFICA");
        }
    }
}
