/*
 * Maps RejeicaoCustoOnline to the REJEICAO_CUSTO_ONLINE table keyed by Id. It sizes its string
 * columns, stores the Situacao enum as a byte, and links each row to a motive and a user through
 * foreign keys.
 */
using Enterprise.Models;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Enterprise.ModelsConfiguration
{
    public class RejeicaoCustoOnlineConfiguration : IEntityTypeConfiguration<RejeicaoCustoOnline>
    {
        public void Configure(EntityTypeBuilder<RejeicaoCustoOnline> builder)
        {
            builder.ToTable("REJEICAO_CUSTO_ONLINE")
                .HasKey(c => c.Id);
            builder.Property(p => p.Id).HasColumnName("ID");
            builder.Property(p => p.NumeroOrdem).HasColumnName("NumOrd");
            builder.Property(p => p.CodigoMotivo).HasColumnName("Cod_Motivo");
            builder.Property(p => p.Item).HasColumnName("Item")
                .HasMaxLength(5)
                .IsUnicode(false)
                .IsFixedLength();

            // The nullable enum is stored as its numeric value in a nullable byte, and null stays
            // null. Members need values from 0 to 255 to read back as themselves.
            builder.Property(p => p.Situacao).HasColumnName("Situacao")
                .HasConversion(
                   to => (byte?)to,
                   from => from.HasValue ? (SituacaoRejeicaoCustoOnline?)from : null);

            builder.Property(p => p.Tipo).HasColumnName("Tipo")
                .HasMaxLength(1)
                .IsUnicode(false)
                .IsFixedLength();

            builder.Property(p => p.Data).HasColumnName("Data");
            builder.Property(p => p.UsuarioOid).HasColumnName("Usuario");
            builder.Property(p => p.Historico).HasColumnName("Historico")
                .HasMaxLength(256)
                .IsUnicode(false);

            // CodigoMotivo is the foreign key to MotivoRejeicaoCustoMedio. WithMany() with no
            // argument means the motive side has no collection of rejections.
            builder.HasOne(p => p.MotivoRejeicaoCustoMedio)
                .WithMany()
                .HasForeignKey(p => p.CodigoMotivo);

            // The same single-sided link ties UsuarioOid to Usuario.
            builder.HasOne(p => p.Usuario)
                .WithMany()
                .HasForeignKey(p => p.UsuarioOid);
        }
    }
}
