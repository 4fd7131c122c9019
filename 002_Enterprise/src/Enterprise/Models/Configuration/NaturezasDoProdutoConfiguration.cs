/*
 * Maps NaturezaProduto to the NATUPROCAD table for EF Core, with Codigo as the primary key.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Enterprise.Models.Configuration;

public class NaturezasDoProdutoConfiguration : IEntityTypeConfiguration<NaturezaProduto>
{
    public void Configure(EntityTypeBuilder<NaturezaProduto> builder)
    {
        builder.ToTable("NATUPROCAD").HasKey(a => a.Codigo);
        // IsRequired makes Codigo non-nullable in the model, which EF Core already requires of a
        // primary key.
        builder.Property(a => a.Codigo).HasColumnName("CODIGO").IsRequired();
        builder.Property(a => a.Descricao).HasColumnName("DESCRICAO");
        builder.Property(a => a.Situacao).HasColumnName("SITUACAO");
    }
}
