/*
 * Maps the branch entity to table FILIALCAD with key Oid, fixed-width char columns for the company
 * and branch codes, and a many-to-one link to its company.
 */
using Enterprise.Models;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Enterprise.Models.Configuration;
public class FilialConfiguration : IEntityTypeConfiguration<Filial>
{
    public void Configure(EntityTypeBuilder<Filial> builder)
    {
        builder.ToTable("FILIALCAD")
        .HasKey(f=> f.Oid);

        builder.Property(f=> f.Oid)
        .HasColumnName("OID");

        builder.Property(f=> f.Nome)
        .HasColumnName("NOME")
        .HasColumnType("varchar");

        builder.Property(f=> f.CodigoEmpresa)
        .HasColumnName("CODEMPRESA")
        .HasColumnType("char");

        builder.Property(f=> f.CodigoFilial)
        .HasColumnName("FILIAL")
        .HasColumnType("char");

         builder.Property(f=> f.Cnpj)
        .HasColumnName("CGC")
        .HasColumnType("varchar");
        
        builder.Property(f=> f.EmpresaOid)
        .HasColumnName("OIDEMPRESA");

        // Nome de parâmetro (NucleoComum.Filial.OBTER_ENDERECO_PELO_CEP), não coluna de FILIALCAD:
        // as consultas FromSql de FILIALCAD trazem só as seis colunas acima.
        builder.Ignore(f=> f.OBTER_ENDERECO_PELO_CEP);

        // Many branches point to one company through EmpresaOid; WithMany() is empty because no
        // collection back to the branches is mapped on the company side.
        builder.HasOne(c=> c.Empresa)
                .WithMany()
                .HasForeignKey(c=> c.EmpresaOid);
    }
}
