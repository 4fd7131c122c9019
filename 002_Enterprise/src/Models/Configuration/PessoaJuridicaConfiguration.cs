/*
 * Maps PessoaJuridica to the PESSOAJURIDICA table. No column is renamed here, so property names
 * serve as column names.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Enterprise.Models.Configuration
{
    public class PessoaJuridicaConfiguration : IEntityTypeConfiguration<PessoaJuridica>
    {
        public void Configure(EntityTypeBuilder<PessoaJuridica> builder)
        {
            builder.ToTable("PESSOAJURIDICA");
        }
    }
}
