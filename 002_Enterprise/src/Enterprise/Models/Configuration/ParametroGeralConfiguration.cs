/*
 * Maps ParametroGeral to ParametCad as a keyless EF Core entity that can be read but not tracked
 * or saved.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Enterprise.Models.Configuration;

public class ParametroGeralConfiguration : IEntityTypeConfiguration<ParametroGeral>
{
    public void Configure(EntityTypeBuilder<ParametroGeral> builder)
    {
        builder.ToTable("ParametCad").HasNoKey();
        // NumeroOrdem is the only property given a column name here.
        builder.Property(p => p.NumeroOrdem).HasColumnName("NumOrd");
    }
}
