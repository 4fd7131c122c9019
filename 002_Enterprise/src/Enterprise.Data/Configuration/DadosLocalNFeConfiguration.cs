/*
 * Maps location address records to the DadosLocalNFe table. Column names such as XLGR, NRO, XCPL,
 * XMUN, CMUN and cPAIS follow the NF-e address tag names, so each property lines up with one field
 * of that layout. No relationships are configured, so the order number is only a key column here.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Enterprise.Models.Configuration;

/// <summary>
/// Entidade que contém os dados do local de entrega ou retirada, para pedidos e notas fiscais
/// </summary>
public class DadosLocalNFeConfiguration : IEntityTypeConfiguration<DadosLocalNFe>
{
    public void Configure(EntityTypeBuilder<DadosLocalNFe> builder)
    {
        // Nome da tabela
        builder.ToTable("DadosLocalNFe")
            // Chave primária
            .HasKey(d => new
            {
                d.NumeroDeOrdem,
                d.TipoLocal
            });
        // Colunas
        builder.Property(d => d.NumeroDeOrdem)
            .HasColumnName("NUMORD");
        builder.Property(c => c.CodigoMunicipioIBGE)
            .HasColumnName("CMUN");
        builder.Property(d => d.TipoLocal)
            .HasColumnName("TIPOLOCAL");
        builder.Property(d => d.Logradouro)
            .HasColumnName("XLGR");
        builder.Property(d => d.Numero)
            .HasColumnName("NRO")
            .HasColumnType("varchar");
        builder.Property(d => d.Complemento)
            .HasColumnName("XCPL")
            .HasColumnType("varchar");
        builder.Property(d => d.Bairro)
            .HasColumnName("XBAIRRO")
            .HasColumnType("varchar");
        builder.Property(c => c.Nome)
            .HasColumnName("xNOME")
            .HasColumnType("varchar");
        builder.Property(d => d.Municipio)
            .HasColumnName("XMUN")
            .HasColumnType("varchar");
        builder.Property(d => d.Uf)
            .HasColumnName("UF")
            .HasColumnType("varchar");
        builder.Property(d => d.Cep)
            .HasColumnName("CEP")
            .HasColumnType("varchar");
        builder.Property(d => d.Cnpj)
            .HasColumnName("CNPJ")
            .HasColumnType("varchar");
        builder.Property(c => c.InscricaoEstadual)
            .HasColumnName("IE")
            .HasColumnType("varchar");
        // Telefone, Logradouro and CodigoIBGEDoPais get no explicit column type, so their store
        // type comes from EF Core's default mapping for each property's CLR type.
        builder.Property(d => d.Telefone)
            .HasColumnName("FONE");
        builder.Property(d => d.Email)
            .HasColumnName("EMAIL")
            .HasColumnType("varchar");
        builder.Property(c => c.CodigoIBGEDoPais)
            .HasColumnName("cPAIS");
        builder.Property(c => c.Pais)
            .HasColumnName("xPAIS")
            .HasColumnType("varchar");
    }
}
