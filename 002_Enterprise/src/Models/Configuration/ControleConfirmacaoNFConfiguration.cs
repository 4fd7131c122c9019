/*
 * Maps the invoice confirmation control entity onto the ControleConfirmacaoNF table, keyed by a
 * single ID column, and gives every property its upper-case column name.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Enterprise.Models.Configuration;

public class ControleConfirmacaoNFConfiguration : IEntityTypeConfiguration<ControleConfirmacaoNF>
{
    public void Configure(EntityTypeBuilder<ControleConfirmacaoNF> builder)
    {
        // Only ID is the key, so several rows may share the same order, order number and item;
        // nothing here makes that combination unique.
        builder.ToTable("ControleConfirmacaoNF")
            .HasKey(p => p.Id);

        builder.Property(a => a.Id)
            .HasColumnName("ID");
        
        builder.Property(a => a.NumeroOrdem)
            .HasColumnName("NUMORD");

        builder.Property(a => a.NumeroPedido)
            .HasColumnName("NUMPED");

        builder.Property(a => a.ItemPedido)
            .HasColumnName("ITEMPEDIDO");

        builder.Property(a => a.StatusNF)
            .HasColumnName("STATUSNF");

        // Only column names are set for AtualizadoEm and UsuarioOid, so their column types follow
        // the entity's property types and EF Core defaults.
        builder.Property(a => a.AtualizadoEm)
            .HasColumnName("ATUALIZADOEM");
        
        builder.Property(a => a.UsuarioOid)
            .HasColumnName("OIDUSUARIO");
    }

}
