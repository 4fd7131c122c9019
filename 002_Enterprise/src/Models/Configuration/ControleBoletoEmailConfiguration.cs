/*
 * Maps the boleto e-mail control entity onto the ControleBoletoEmail table, naming each column. It
 * also converts the two status codes between integers in the model and decimals in the stored
 * column.
 */
using System;
using Enterprise.Models;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Enterprise.Models.Configuration
{
    public class ControleBoletoEmailConfiguration : IEntityTypeConfiguration<ControleBoletoEmail>
    {
        public void Configure(EntityTypeBuilder<ControleBoletoEmail> builder)
        {
            builder.ToTable("ControleBoletoEmail")
                .HasKey(d => d.Id);

            builder.Property(d => d.Id)
                .HasColumnName("ID");

            builder.Property(d => d.NumeroPedido)
                .HasColumnName("NUMPED");

            builder.Property(d => d.NumeroOrdem)
                .HasColumnName("NUMORD");

            builder.Property(d => d.OidDocumentoOrigem)
                .HasColumnName("RDOCDEORIGEM");

            builder.Property(d => d.DataEmissao)
                .HasColumnName("EMISSAO");

            builder.Property(d => d.DataEnvio)
                .HasColumnName("DATAENVIO");

            builder.Property(d => d.OidContasReceber)
                .HasColumnName("RCONTAARECEBER");

            // On write, a positive code becomes a decimal and zero or a negative code becomes 0,
            // so -1 is saved as 0. On read, a positive decimal goes through Convert.ToInt32, which
            // rounds ties to the even integer (2.5 becomes 2), and anything else reads as 0.
            builder.Property(p => p.SituacaoEnvio)
                .HasConversion(
                    v => v > 0 ? Convert.ToDecimal(v) : new decimal(),
                    v => v > 0 ? Convert.ToInt32(v) : 0)
                .HasColumnName("SITUACAOENVIO");

            // Uses the same conversion as SituacaoEnvio, so a negative error code written here
            // also reads back as 0.
            builder.Property(p => p.SituacaoErro)
                .HasConversion(
                    v => v > 0 ? Convert.ToDecimal(v) : new decimal(),
                    v => v > 0 ? Convert.ToInt32(v) : 0)
                .HasColumnName("SITUACAOERRO");
        }
    }
}
