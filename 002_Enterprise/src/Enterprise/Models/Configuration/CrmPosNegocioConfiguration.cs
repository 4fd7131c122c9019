/*
 * Maps the CrmPosNegocio entity onto the CRM_POS_NEGOCIO table and binds its reference columns. It
 * links each record one-way to its client, contact, seller and indicator. It also owns the
 * Atividades collection, whose inverse navigation and foreign key CrmAtividadeConfiguration sets.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Enterprise.Models.Configuration
{
    public class CrmPosNegocioConfiguration : IEntityTypeConfiguration<CrmPosNegocio>
    {
        public void Configure(EntityTypeBuilder<CrmPosNegocio> builder)
        {
            builder.ToTable("CRM_POS_NEGOCIO");

            builder.Property(c => c.ClienteOid).HasColumnName("RPESSOA");
            builder.Property(c => c.Oid).HasColumnName("OID");
            builder.Property(c => c.ContatoOid).HasColumnName("RCONTATO");
            builder.Property(c => c.VendedorOid).HasColumnName("RVENDEDOR");
            builder.Property(c => c.IndicadorOid).HasColumnName("RINDICADOR");

            builder.Property(c => c.DataProvavel).HasColumnName("DATAPROVAVEL");
            builder.Property(c => c.ValorProvavel).HasColumnName("VALORPROVAVEL");

            builder.HasOne(c => c.Cliente)
                   .WithMany()
                   .HasForeignKey(c => c.ClienteOid);

            builder.HasOne(c => c.Contato)
                   .WithMany()
                   .HasForeignKey(c => c.ContatoOid);

            builder.HasOne(c => c.Vendedor)
                   .WithMany()
                   .HasForeignKey(c => c.VendedorOid);

            // Indicador is a separate link from Vendedor and is read through the RINDICADOR
            // column.
            builder.HasOne(c => c.Indicador)
                   .WithMany()
                   .HasForeignKey(c => c.IndicadorOid);

            // No foreign key is given here. EF Core merges this with the CrmAtividade side, which
            // names CrmPosNegocioOid, into a single one-to-many relationship.
            builder.HasMany(c => c.Atividades)
                   .WithOne(a => a.CrmPosNegocio);
        }
    }
}
