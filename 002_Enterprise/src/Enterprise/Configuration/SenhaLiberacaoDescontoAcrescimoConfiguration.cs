/*
 * Maps the password-release entity to the SenhVenDesctoAcrescimo table through EF Core's fluent
 * API. EF Core applies it when it builds the model, and each property is tied to a column name
 * that differs from its own.
 */
using Enterprise.Models;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Enterprise.Models.Configuration
{
    public class SenhaLiberacaoDescontoAcrescimoConfiguration : IEntityTypeConfiguration<SenhaLiberacaoDescontoAcrescimo>
    {
        public void Configure(EntityTypeBuilder<SenhaLiberacaoDescontoAcrescimo> builder)
        {
            // CodigoSenha is the primary key, so every row needs a distinct, non-null value.
            builder.ToTable("SenhVenDesctoAcrescimo").HasKey(p => p.CodigoSenha);
            builder.Property(p => p.CodigoSenha).HasColumnName("CodSen");
            builder.Property(p => p.PercentualMaximoDecrescimoJuros).HasColumnName("PercDescJurosRecto");
            builder.Property(p => p.PercentualMaximoDescontoParcela).HasColumnName("PercMaximoDescontoParcela");
        }
    }
}
