/*
 * Maps the CrmAtividade entity onto the CRM_ATIVIDADE table. It links each activity to its client,
 * contact, seller, next seller and parent CrmPosNegocio. The first four links are one-way, because
 * the related types expose no collection back. The parent link is the same relationship that
 * CrmPosNegocioConfiguration declares from the other side, and this side names its foreign key.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Enterprise.Models.Configuration
{
    public class CrmAtividadeConfiguration : IEntityTypeConfiguration<CrmAtividade>
    {
        public void Configure(EntityTypeBuilder<CrmAtividade> builder)
        {
            builder.ToTable("CRM_ATIVIDADE").HasKey(C => C.Oid);

            builder.Property(c => c.Oid).HasColumnName("OID");

            builder.Property(c => c.ClienteOid).HasColumnName("RPESSOA");
            builder.Property(c => c.CrmPosNegocioOid).HasColumnName("RNEGOCIOPOSSIVEL");
            // AtividadeOid here and ProximaAtividadeOid below are mapped only as plain columns,
            // with no navigation or relationship set up for them.
            builder.Property(c => c.AtividadeOid).HasColumnName("RATIVIDADE");
            builder.Property(c => c.VendedorOid).HasColumnName("RVENDEDOR");
            builder.Property(c => c.ProximoVendedorOid).HasColumnName("RPROXIMOVENDEDOR");
            builder.Property(c => c.ContatoOid).HasColumnName("RCONTATO");

            builder.Property(c => c.Data).HasColumnName("DATA");
            builder.Property(c => c.ProximoContato).HasColumnName("PROXIMOCONTATO");
            builder.Property(c => c.ProximaAtividadeOid).HasColumnName("RPROXIMAATIVIDADE");
            builder.Property(c => c.Observacao).HasColumnType("varchar").HasColumnName("Observacao");

            builder.HasOne(c => c.Cliente)
                   .WithMany()
                   .HasForeignKey(c => c.ClienteOid);

            builder.HasOne(c => c.Contato)
                   .WithMany()
                   .HasForeignKey(c => c.ContatoOid);

            builder.HasOne(c => c.Vendedor)
                   .WithMany()
                   .HasForeignKey(c => c.VendedorOid);

            // ProximoVendedor is its own relationship apart from Vendedor, each with its own
            // foreign key column, so the two sellers can differ.
            builder.HasOne(c => c.ProximoVendedor)
                   .WithMany()
                   .HasForeignKey(c => c.ProximoVendedorOid);

            builder.HasOne(c => c.CrmPosNegocio)
                   .WithMany(i => i.Atividades)
                   .HasForeignKey(c => c.CrmPosNegocioOid);
        }
    }
}
