/*
 * Maps the additional-data entity onto table MU_SPEDCTB_DADOSADICIONAIS and gives each listed
 * property an upper-case, underscore-separated column name. No type, length or nullability is set
 * here, so those follow EF Core conventions from the property types.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Enterprise.Models.Configuration
{
    /// <summary>
    /// Configuração da entidade <see cref="MUSPEDCTBDadosAdicionais"/>
    /// </summary>
    public class MUSPEDCTBDadosAdicionaisConfiguration : IEntityTypeConfiguration<MUSPEDCTBDadosAdicionais>
    {
        /// <summary>
        /// Configuração da entidade <see cref="MUSPEDCTBDadosAdicionais"/>
        /// </summary>
        /// <param name="builder"></param>
        public void Configure(EntityTypeBuilder<MUSPEDCTBDadosAdicionais> builder)
        {
            // Id alone is the primary key, so reads and updates locate a row by it.
            builder.ToTable("MU_SPEDCTB_DADOSADICIONAIS")
                   .HasKey(t => t.Id);

            builder.Property(t => t.Id)
                   .HasColumnName("ID");

            builder.Property(t => t.NomeAuditor)
                   .HasColumnName("NOME_AUDITOR");

            builder.Property(t => t.CpfCnpjAuditor)
                   .HasColumnName("CPFCNPJ_AUDITOR");

            builder.Property(t => t.RegistroAuditor)
                   .HasColumnName("REGISTRO_AUDITOR");

            // FinalidadeEscrituracao, like the auditor fields, has no value conversion, so its
            // stored value passes through to the property unchanged.
            builder.Property(t => t.FinalidadeEscrituracao)
                   .HasColumnName("FINALIDADE_ESCRITURACAO");

            builder.Property(t => t.ScpCnpj)
                   .HasColumnName("SCP_CNPJ");
        }
    }
}
