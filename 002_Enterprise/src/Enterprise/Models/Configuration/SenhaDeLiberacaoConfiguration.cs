/*
 * Maps SenhaDeLiberacao onto the senhvencad table, pairing a password code with the authorised
 * name.
 */
using Microsoft.EntityFrameworkCore;

namespace Enterprise.Models.Configuration
{
    public class SenhaDeLiberacaoConfiguration : IEntityTypeConfiguration<SenhaDeLiberacao>
    {
        public void Configure(Microsoft.EntityFrameworkCore.Metadata.Builders.EntityTypeBuilder<SenhaDeLiberacao> builder)
        {
            // CodigoSenha, stored as codsen, is the key, so each code appears once.
            builder.ToTable("senhvencad")
                .HasKey(l => l.CodigoSenha);

            builder.Property(l => l.CodigoSenha).HasColumnName("codsen");
            builder.Property(l => l.NomeAutorizado).HasColumnName("nomeaut");
        }
    }
}
