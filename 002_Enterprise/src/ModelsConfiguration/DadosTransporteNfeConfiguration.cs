/*
 * Maps the DadosTransporteNfe entity to the DADOSTRANSPORTENFE table, renaming each property to
 * its column. It also stores the freight mode enum as a one-digit numeric with a database default.
 */
using Enterprise.Models;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Enterprise.ModelsConfiguration;

public class DadosTransporteNfeConfiguration : IEntityTypeConfiguration<DadosTransporteNfe>
{
    public void Configure(EntityTypeBuilder<DadosTransporteNfe> builder)
    {
        // NumeroDeOrdem is the primary key, so the table holds at most one transport row per order
        // number.
        builder.ToTable("DADOSTRANSPORTENFE")
            .HasKey(d => d.NumeroDeOrdem);

        builder.Property(d => d.NumeroDeOrdem)
            .HasColumnName("NUMORD");
        builder.Property(d => d.Cpf)
            .HasColumnName("cpf");
        builder.Property(d => d.Nome)
            .HasColumnName("xnome");
        builder.Property(d => d.Endereco)
            .HasColumnName("xender");
        builder.Property(d => d.Municipio)
            .HasColumnName("xmun");
        builder.Property(d => d.Uf)
            .HasColumnName("uf");
        builder.Property(d => d.Rntc)
            .HasColumnName("rntc");
        builder.Property(d => d.Placa)
            .HasColumnName("Placa");
        // The nullable enum passes through decimal? to fit numeric(1, 0), which allows values 0 to
        // 9. Because the CLR default is null, a null ModalidadeFrete on insert is left out and the
        // database stores the CIF default.
        builder.Property(d => d.ModalidadeFrete)
            .HasColumnName("ModFrete")
            .HasDefaultValue(TipoDoFrete.ContratacaoFretePorContaDoRemetente_CIF)
            .HasColumnType("numeric(1, 0)")
            .HasConversion(
                to => to.HasValue ? (decimal?)to : null,
                from => from.HasValue ? (TipoDoFrete?)from : null);
    }
}
