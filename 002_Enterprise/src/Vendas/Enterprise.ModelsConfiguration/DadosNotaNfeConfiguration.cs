/*
 * Maps the DadosNotaNfe entity to the DadosNotaNfe table for EF Core, keyed by NumeroDeOrdem, and
 * gives each property its column name and, where needed, a store type, precision, length,
 * conversion or database default. EF Core calls Configure once while it builds the model, so these
 * settings shape the queries, inserts and generated schema for this entity.
 */
using Enterprise.Models;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Enterprise.ModelsConfiguration
{
    public class DadosNotaNfeConfiguration : IEntityTypeConfiguration<DadosNotaNfe>
    {
        public void Configure(EntityTypeBuilder<DadosNotaNfe> builder)
        {
            // The primary key is NumeroDeOrdem, which its property mapping below stores in the
            // NUMORD column.
            builder.ToTable("DadosNotaNfe")
                .HasKey(d => d.NumeroDeOrdem);

            builder.Property(c => c.CodigoMunicipioDestinatario).HasColumnName("CMUND");
            builder.Property(c => c.CNPJ).HasColumnName("CNPJ").HasColumnType("varchar");
            builder.Property(d => d.Cnpjd).HasColumnName("CNPJD").HasColumnType("varchar");
            builder.Property(d => d.NomeDestinatario).HasColumnName("XNOMED");
            builder.Property(d => d.NumeroDeOrdem).HasColumnName("NUMORD");
            builder.Property(d => d.NumeroDestinatario).HasColumnName("NROD").HasColumnType("varchar");
            builder.Property(d => d.LogradouroDestinatario).HasColumnName("XLGRD");
            builder.Property(d => d.BairroDestinatario).HasColumnName("XBAIRROD");
            builder.Property(c => c.CEP).HasColumnName("CEP").HasColumnType("varchar");
            builder.Property(d => d.CepDestinatario).HasColumnName("CEPD").HasColumnType("varchar");
            builder.Property(d => d.UFDestinatario).HasColumnName("UFD").HasColumnType("varchar");
            builder.Property(d => d.MunicipioDestinatario).HasColumnName("XMUND");
            builder.Property(d => d.ComplementoDestinatraio).HasColumnName("XCPLD");
            builder.Property(d => d.Telefone).HasColumnName("FONED");
            builder.Property(d => d.Email).HasColumnName("Email");
            builder.Property(d => d.LogoDanfe).HasColumnName("LOGODANFE");
            builder.Property(d => d.TipoNota).HasColumnName("TPNF");
            // Precision 15 with scale 4 allows up to 11 digits before the decimal point and 4
            // after it, e.g. 12345678901.2345.
            builder.Property(d => d.QuantidadeBCMonoRet).HasColumnName("QBCMONORET").HasPrecision(15, 4);
            // Scale 2 keeps two decimal places: a value such as 10.005 is stored with two digits
            // after the point.
            builder.Property(d => d.ValorICMSMonoRET).HasColumnName("VICMSMONORET").HasPrecision(15, 2);
            // The enum is stored as a nullable short through the two-way conversion. When the
            // property holds its CLR default on insert, EF Core leaves the column out of the
            // INSERT and the database default, Presencial converted to short, is written instead.
            builder.Property(d => d.IndicadorPresenca).HasColumnName("INDPRES")
                   .HasConversion(
                          to => (short?)to,
                          from => (IndicadorPresenca?)from
                   )
                   .HasDefaultValue(IndicadorPresenca.Presencial);
            builder.Property(d => d.CRT).HasColumnName("CRT").HasColumnType("varchar");
            // The exit date and the exit time below both map to datetime columns, so each is
            // stored as a full date-and-time value.
            builder.Property(d => d.DataSaida).HasColumnName("dSaiEnt").HasColumnType("datetime");
            builder.Property(d => d.HoraSaida).HasColumnName("hSaiEnt").HasColumnType("datetime");
            // numeric(1, 0) holds a single digit with no decimals, so only values from -9 to 9
            // fit.
            builder.Property(d => d.TipoEmissao).HasColumnName("TpEmis").HasColumnType("numeric(1, 0)");
            builder.Property(d => d.DataEmissao).HasColumnName("dEmi").HasColumnType("datetime");
            // numeric(9, 0) takes whole numbers up to 999999999. A 0 on insert is left to the
            // database default, which is also 0, so the stored result is the same.
            builder.Property(d => d.Nnf).HasColumnName("nNF")
                                                    .HasColumnType("numeric(9, 0)")
                                                    .HasDefaultValue(0m);
            // numeric(3, 0) limits this value to whole numbers up to 999.
            builder.Property(d => d.Serie).HasColumnName("Serie")
                                                    .HasColumnType("numeric(3, 0)")
                                                    .HasDefaultValue(0m);

            // The six PIS and COFINS values below share one shape: numeric(15, 2), two decimal
            // places and a database default of 0.
            builder.Property(d => d.ValorBaseCalculoPIS)
                   .HasColumnName("VBCPIS")
                   .HasColumnType("numeric(15, 2)")
                   .HasDefaultValue(0m);

            builder.Property(d => d.AliquotaPIS)
                   .HasColumnName("PPIS")
                   .HasColumnType("numeric(15, 2)")
                   .HasDefaultValue(0m);

            builder.Property(d => d.ValorPIS)
                   .HasColumnName("VPIS")
                   .HasColumnType("numeric(15, 2)")
                   .HasDefaultValue(0m);

            builder.Property(d => d.ValorBaseCalculoCOFINS)
                   .HasColumnName("VBCOFINS")
                   .HasColumnType("numeric(15, 2)")
                   .HasDefaultValue(0m);

            builder.Property(d => d.AliquotaCOFINS)
                   .HasColumnName("PCOFINS")
                   .HasColumnType("numeric(15, 2)")
                   .HasDefaultValue(0m);

            builder.Property(d => d.ValorCOFINS)
                   .HasColumnName("VCOFINS")
                   .HasColumnType("numeric(15, 2)")
                   .HasDefaultValue(0m);

            // A non-Unicode text column of at most 2000 characters.
            builder.Property(
                d => d.InformacoesAdicionaisInteresseFisco)
                   .HasColumnName("INFADFISCO")
                   .HasMaxLength(2000)
                   .IsUnicode(false);
        }
    }
}
