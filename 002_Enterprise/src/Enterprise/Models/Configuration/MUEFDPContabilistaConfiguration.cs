/*
 * Maps the accountant entity onto table MU_EFDPC_CONTABILISTA for Entity Framework Core and names
 * a column for each listed property. EF Core calls Configure once while it builds the model, and
 * the resulting mapping then drives every query and save of this entity.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Enterprise.Models.Configuration
{
    /// <summary>
    /// Configuração da entidade <see cref="MUEFDPContabilista"/>
    /// </summary>
    public class MUEFDPContabilistaConfiguration : IEntityTypeConfiguration<MUEFDPContabilista>
    {
        /// <summary>
        /// Configuração da entidade <see cref="MUEFDPContabilista"/>
        /// </summary>
        /// <param name="builder"></param>
        public void Configure(EntityTypeBuilder<MUEFDPContabilista> builder)
        {
            // IdContabilista alone is the primary key, so EF Core tracks, finds and updates rows
            // by this value only.
            builder.ToTable("MU_EFDPC_CONTABILISTA")
                   .HasKey(m => m.IdContabilista);

            builder.Property(m => m.IdContabilista)
                   .HasColumnName("IDCONTABILISTA");

            // Nome is forced to non-Unicode varchar instead of the provider's default string type;
            // every other column here keeps the type that EF Core conventions derive from its
            // property.
            builder.Property(m => m.Nome)
                   .HasColumnName("NOME")
                   .HasColumnType("varchar");

            builder.Property(m => m.Cpf)
                   .HasColumnName("CPF");

            builder.Property(m => m.Rua)
                   .HasColumnName("RUA");

            builder.Property(m => m.Numero)
                   .HasColumnName("NUMERO");

            builder.Property(m => m.Complemento)
                   .HasColumnName("COMPLEMENTO");

            builder.Property(m => m.Bairro)
                   .HasColumnName("BAIRRO");

            builder.Property(m => m.Cep)
                   .HasColumnName("CEP");

            // Telefone is the only property in this mapping whose column name is not its own name
            // in upper case; it is stored in FONE.
            builder.Property(m => m.Telefone)
                   .HasColumnName("FONE");

            builder.Property(m => m.Email)
                   .HasColumnName("EMAIL");

            builder.Property(m => m.Crc)
                   .HasColumnName("CRC");
        }
    }
}
