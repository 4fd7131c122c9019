/*
 * Maps rejection reasons to MOTIVO_REJEICAO_CMEDIO with an ID key and a reason text limited to 256
 * non-Unicode characters.
 */
using Enterprise.Models;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Enterprise.ModelsConfiguration;

public class MotivoRejeicaoCustoMedioConfiguration : IEntityTypeConfiguration<MotivoRejeicaoCustoMedio>
{
    public void Configure(EntityTypeBuilder<MotivoRejeicaoCustoMedio> builder)
    {
        builder.ToTable("MOTIVO_REJEICAO_CMEDIO").HasKey(p => p.Id);

        builder.Property(p => p.Id).HasColumnName("ID");

        builder.Property(v => v.Motivo).HasMaxLength(256).HasColumnName("Motivo").IsUnicode(false);
    }
}
