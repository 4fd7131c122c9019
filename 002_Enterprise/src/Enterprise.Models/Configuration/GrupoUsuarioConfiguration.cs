/*
 * Maps the GrupoUsuario entity onto the GrupUsuCad table for Entity Framework Core, which calls
 * Configure once while it builds the model. Each property is bound to an abbreviated column name,
 * and the primary key is the pair of group and system code.
 */
namespace Enterprise.Models.Configuration;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

public class GrupoUsuarioConfiguration : IEntityTypeConfiguration<GrupoUsuario>
{
    public void Configure(EntityTypeBuilder<GrupoUsuario> builder)
    {
        // The key is composite, so a group can hold one row per system code, and only the pair of
        // values, not either one alone, identifies a row.
        builder.ToTable("GrupUsuCad").HasKey(a => new { a.Grupo, a.CodigoSistema });

        builder.Property(a => a.Grupo).HasColumnName("Grupo");
        builder.Property(a => a.CodigoSistema).HasColumnName("CodSis");
        builder.Property(a => a.PermissaoSistema).HasColumnName("PermSis");

        // Seven permission properties, one per area (cadastros, tabelas, movimentos, relatorios,
        // consultas, utilitarios, adicionais), each map to a PermXxx column, and the
        // ChaveConferencia block below covers the same seven areas with s-prefixed columns.
        builder.Property(a => a.PermissoesCadastros).HasColumnName("PermCad");
        builder.Property(a => a.PermissoesTabelas).HasColumnName("PermTab");
        builder.Property(a => a.PermissoesMovimentos).HasColumnName("PermMov");
        builder.Property(a => a.PermissoesRelatorios).HasColumnName("PermRel");
        builder.Property(a => a.PermissoesConsultas).HasColumnName("PermCon");
        builder.Property(a => a.PermissoesUtilitarios).HasColumnName("PermUti");
        builder.Property(a => a.PermissoesAdicionais).HasColumnName("PermAdic");

        builder.Property(a => a.ChaveConferenciaRelatorios).HasColumnName("sRel");
        builder.Property(a => a.ChaveConferenciaConsultas).HasColumnName("sCon");
        builder.Property(a => a.ChaveConferenciaMovimentos).HasColumnName("sMov");
        builder.Property(a => a.ChaveConferenciaCadastros).HasColumnName("sCad");
        builder.Property(a => a.ChaveConferenciaTabelas).HasColumnName("sTab");
        builder.Property(a => a.ChaveConferenciaUtilitarios).HasColumnName("sUti");
        builder.Property(a => a.ChaveConferenciaAdicionais).HasColumnName("sAdic");
    }
}
