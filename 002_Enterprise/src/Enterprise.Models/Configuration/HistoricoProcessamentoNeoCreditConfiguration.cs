/*
 * Maps HistoricoProcessamentoNeoCredit to HISTORICOPROCESSAMENTONEOCREDIT and ties each row to its
 * parent ProcessamentoNeoCredit, whose Historicos collection holds these rows. The score, merit
 * and demerit values, the approved limit and the JSON sent and received are each stored in their
 * own column.
 */
namespace Enterprise.Models.Configuration;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

public class HistoricoProcessamentoNeoCreditConfiguration : IEntityTypeConfiguration<HistoricoProcessamentoNeoCredit>
{
    public void Configure(EntityTypeBuilder<HistoricoProcessamentoNeoCredit> builder)
    {
        builder.ToTable("HISTORICOPROCESSAMENTONEOCREDIT").HasKey(d => d.Id);

        // ValueGeneratedOnAdd lets the store produce Id when a row is inserted, so new rows are
        // added with Id left at its default.
        builder.Property(d => d.Id)
          .ValueGeneratedOnAdd();

        // The property is named for NeoCredit but its column is IDPROCESSAMENTOPEDIDO, and this
        // same property serves as the foreign key defined at the end.
        builder.Property(n => n.IdProcessamentoNeoCredit)
          .HasColumnName("IDPROCESSAMENTOPEDIDO");

        builder.Property(n => n.OidStatus)
          .HasColumnName("OIDSTATUS");

        builder.Property(n => n.StatusNeocredit)
          .HasColumnName("STATUSNEOCREDIT");

        builder.Property(n => n.Score)
          .HasColumnName("SCORE");

        builder.Property(n => n.Merito)
          .HasColumnName("MERITOS");

        builder.Property(n => n.Demerito)
          .HasColumnName("DEMERITOS");

        // Precision 18 with scale 2 allows up to 16 digits before the decimal point and two after
        // it.
        builder.Property(n => n.LimiteAprovado)
          .HasColumnName("LIMITEAPROVADO")
          .HasPrecision(18, 2);

        builder.Property(n => n.Historico)
          .HasColumnName("HISTORICO")
          .HasColumnType("varchar");

        builder.Property(n => n.DataProcessamento)
          .HasColumnName("DATAPROCESSAMENTO");

        builder.Property(n => n.JsonEnvio)
          .HasColumnName("JSONENVIO");

        builder.Property(n => n.JsonRetorno)
          .HasColumnName("JSONRETORNO");

        // This is a one-to-many link, where a parent owns many history rows and each row points
        // back to exactly one parent through IdProcessamentoNeoCredit.
        builder.HasOne(od => od.ProcessamentoNeoCredit)
          .WithMany(o => o.Historicos)
          .HasForeignKey(od => od.IdProcessamentoNeoCredit);
    }
}
