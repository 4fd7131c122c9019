/*
 * Maps TipoPesquisa onto the TIPOPESQUISA table, binding the R-prefixed reference Oids to their
 * columns and storing the BaseComIPI and Cascata flags as integers. No key is set here, so the
 * primary key comes from EF Core conventions.
 */
using Microsoft.EntityFrameworkCore;

namespace Enterprise.Models.Configuration
{

    public class TipoPesquisaConfiguration : IEntityTypeConfiguration<TipoPesquisa>
    {

        public void Configure(Microsoft.EntityFrameworkCore.Metadata.Builders.EntityTypeBuilder<TipoPesquisa> builder)
        {
            builder.ToTable("TIPOPESQUISA");

            //CONFIGURAÇÃO DAS PROPRIEDADES
            builder.Property(c => c.TipoOid)
                .HasColumnName("RTIPO");

            builder.Property(c => c.SinalOid)
                .HasColumnName("RSINAL");

            // true is written as 1 and false as 0; on reading only 1 becomes true, so any other
            // stored number, for example 2, reads false.
            builder.Property(c => c.BaseComIPI)
                .HasColumnName("BASECOMIPI")
                .HasConversion(
                v => v ? 1 : 0,
                v => v == 1
                );

            builder.Property(c => c.OidCalculo)
                .HasColumnName("RCALCULO");

            builder.Property(c => c.OidBaseCalculo)
                .HasColumnName("RBASECALCULO");

            // Uses the same 1/0 conversion as BaseComIPI, so both flags must be stored as integer
            // columns.
            builder.Property(c => c.Cascata)
               .HasColumnName("CASCATA")
               .HasConversion(
                v => v ? 1 : 0,
                v => v == 1
                );

            // Codigo is forced to varchar, so codes are stored as text even if they hold only
            // digits.
            builder.Property(c => c.Codigo)
                .HasColumnName("CODIGO")
                .HasColumnType("varchar");
        }

    }

}
