/*
 * Maps warehouse records to the DepFechCad table, keyed by the deposit code. Each row holds
 * address, tax registration, the current invoice number and the RPESSOA reference. One boolean
 * flag is stored as a decimal and converted on each save and read.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Enterprise.Models.Configuration;

/// <summary>
/// Entidade de Deposito
/// </summary>
public class DepositoConfiguration : IEntityTypeConfiguration<Deposito>
{
    public void Configure(EntityTypeBuilder<Deposito> builder)
    {
        // Nome da tabela
        builder.ToTable("DepFechCad")
            // Chave primária
            .HasKey(d => d.CodigoDeposito);
        // Colunas
        builder.Property(d => d.CodigoDeposito)
            .HasColumnName("deposito");
        builder.Property(d => d.Nome)
            .HasColumnName("NOME")
            .HasColumnType("varchar");
        // Only Nome carries an explicit varchar type. The other text columns take EF Core's
        // default store type for their CLR type.
        builder.Property(d => d.Endereco)
            .HasColumnName("endereco");
        builder.Property(d => d.Bairro)
            .HasColumnName("bairro");
        builder.Property(d => d.Cidade)
            .HasColumnName("cidade");
        builder.Property(d => d.Estado)
            .HasColumnName("estado");
        builder.Property(d => d.CEP)
            .HasColumnName("cep");
        builder.Property(d => d.CaixaPostal)
            .HasColumnName("cxpostal");
        builder.Property(d => d.Telefone)
            .HasColumnName("fone");
        builder.Property(d => d.Telex)
            .HasColumnName("telex");
        builder.Property(d => d.CpfCnpj)
            .HasColumnName("cgc");
        builder.Property(d => d.InscricaoEstadual)
            .HasColumnName("inscrest");
        builder.Property(d => d.NumeroNotaFiscalAtual)
            .HasColumnName("NUMATUALNF");
        builder.Property(d => d.OidPessoa)
            .HasColumnName("RPESSOA");
        // The column holds a decimal flag. Saving writes 1 for true and 0 for false, while reading
        // treats any nonzero value as true, so a stored 2 or -1 also reads back as true.
        builder.Property(d => d.AceitaQuantidadeMinimaAmostra)
            .HasColumnName("AceitaQuantidadeMinimaAmostra")
            .HasConversion(
                v => v == true ? 1m : 0m, // Converta bool para decimal ao salvar
                v => v != 0m // Converta decimal para bool ao ler
            );
    }
}
