/*
 * Maps the participant entity onto table MU_SPEDCTB_PARTICIPANTE, with IdParticipante as key and
 * named columns for name and CPF/CNPJ.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Enterprise.Models.Configuration
{
    /// <summary>
    /// Configuração da entidade <see cref="MUSPEDCTBParticpante"/>
    /// </summary>
    public class MUSPEDCTBParticpanteConfiguration : IEntityTypeConfiguration<MUSPEDCTBParticpante>
    {
        /// <summary>
        /// Configuração da entidade <see cref="MUSPEDCTBParticpante"/>
        /// </summary>
        /// <param name="builder"></param>
        public void Configure(EntityTypeBuilder<MUSPEDCTBParticpante> builder)
        {
            // The key is declared before its column name is set; EF Core builds the whole model
            // before use, so this order has no effect.
            builder.ToTable("MU_SPEDCTB_PARTICIPANTE")
                   .HasKey(m => m.IdParticipante);

            // Nome is stored as non-Unicode varchar.
            builder.Property(m => m.Nome)
                   .HasColumnName("NOME")
                   .HasColumnType("varchar");

            builder.Property(m => m.CpfCnpj)
                   .HasColumnName("CPF_CNPJ");

            builder.Property(m => m.IdParticipante)
                   .HasColumnName("IDPARTICIPANTE");
        }
    }
}
