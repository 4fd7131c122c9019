/*
 * Maps Transportadora to TABTRANFAT, keyed by CodigoTran, with the column names' mixed casing kept
 * as given. It adds value conversions for the two flag properties and database defaults for two
 * columns.
 */
using Enterprise.Models;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Enterprise.ModelsConfiguration
{
    public class TransportadoraConfiguration : IEntityTypeConfiguration<Transportadora>
    {
        public void Configure(EntityTypeBuilder<Transportadora> builder)
        {
            builder.ToTable("TABTRANFAT");
            builder.HasKey(t => t.CodigoTran);
            builder.Property(t => t.CodigoTran).HasColumnName("codtran");
            builder.Property(t => t.Nome).HasColumnName("NOME").HasColumnType("varchar");
            builder.Property(t => t.CgcCpf).HasColumnName("cgccpf");
            builder.Property(t => t.Apelido).HasColumnName("APELIDO");
            builder.Property(t => t.Endereco).HasColumnName("endereco");
            builder.Property(t => t.Cidade).HasColumnName("cidade");
            builder.Property(t => t.Estado).HasColumnName("estado");
            builder.Property(t => t.Bairro).HasColumnName("bairro");
            builder.Property(t => t.Cep).HasColumnName("cep");
            builder.Property(t => t.Telefone).HasColumnName("tel");
            builder.Property(t => t.Placa).HasColumnName("placa");
            // Stored as an integer: true writes 1 and false writes 0. On read only 1 is true, so a
            // stored 2 reads back false.
            builder.Property(t => t.EmiteEtiquetaFreteRapido).HasColumnName("EmiteEtiquetaFreteRapido").HasConversion(p => (bool)p ? 1 : 0, p => p == 1);
            builder.Property(t => t.TipoTransportadora).HasColumnName("TipoTransportadora").IsRequired(false);
            // On insert, a TipoTransporte left at its CLR default is omitted, so the database
            // default of 7 applies.
            builder.Property(t => t.TipoTransporte).HasColumnName("TipoTransporte").HasDefaultValue(7);
            // Nullable bool kept as nullable decimal: true→1, false→0, null→null, and on read only
            // 1 is true. A new row left null gets the database default false, stored as 0.
            builder.Property(t => t.FazMontagem).HasColumnName("FazMontagem").HasDefaultValue(false)
                .HasConversion(to => to.HasValue ? to.Value ? 1 : 0 : default(decimal?), 
                from => from.HasValue ? from.Value == 1 : default(bool?));
        }
    }
}
