/*
 * Maps addresses to table ENDERECO and links each address to a city through RCIDADE and to its
 * owning person through RITEM.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Enterprise.Models.Configuration;

public class EnderecoConfiguration: IEntityTypeConfiguration<Endereco>
{
    public void Configure(EntityTypeBuilder<Endereco> builder)
    {
        builder.ToTable("ENDERECO");

        builder.Property(e => e.Cep).HasColumnName("CEP");
        builder.Property(e => e.Bairro).HasColumnName("BAIRRO");
        builder.Property(e => e.Complemento).HasColumnName("COMPLEMENTO");
        builder.Property(e => e.Numero).HasColumnName("NUMERO");
        builder.Property(e => e.Referencia).HasColumnName("REFERENCIA");
        builder.Property(e => e.CidadeOid).HasColumnName("RCIDADE");
        builder.Property(e => e.PessoaOid).HasColumnName("RITEM");
        
        // WithMany() with no argument gives Cidade no collection of addresses, so only Endereco
        // navigates this link.
        builder.HasOne(e => e.Cidade).WithMany().HasForeignKey(e => e.CidadeOid);
        // Pessoa.Enderecos is the inverse side of this link and is filled through the RITEM
        // column.
        builder.HasOne(e => e.Pessoa).WithMany(p => p.Enderecos).HasForeignKey(e => e.PessoaOid);
    }
}
