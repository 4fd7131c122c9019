using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Enterprise.Models.Configuration;

/// <summary>
/// Tabela de dados do tipo de Departamento do CRM
/// </summary>
public class DepartamentoECommerceConfiguration : IEntityTypeConfiguration<DepartamentoECommerce>
{
    /// <summary>
    /// PlataformaECommerceOid is mapped only as a column. No relationship or navigation is
    /// configured for it here.
    /// </summary>
    public void Configure(EntityTypeBuilder<DepartamentoECommerce> builder)
    {
        // Nome da tabela
        builder.ToTable("DEPARTAMENTO_ECOMMERCE")
            // Chave primária 
            .HasKey(d => d.Id);
        // Colunas
        builder.Property(d => d.Id)
            .HasColumnName("ID");
        builder.Property(d => d.Codigo)
            .HasColumnName("CODIGO");
        builder.Property(d => d.Nome)
            .HasColumnName("NOME")
            .HasColumnType("varchar");
        builder.Property(d => d.PlataformaECommerceOid)
            .HasColumnName("RPLATAFORMA");
    }
}
