/*
 * Maps DivisaoVenda to DivisaoDaVenda and stores the TipoVendedor enum as an int. It links each
 * row to a ContaAReceber by its key and to a Vendedor by PessoaOid.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using System.Linq;

namespace Enterprise.Models.Configuration
{
    public class DivisaoVendaConfiguration : IEntityTypeConfiguration<DivisaoVenda>
        {
            public void Configure(EntityTypeBuilder<DivisaoVenda> builder)
            {
                builder.ToTable("DivisaoDaVenda").HasKey(p => p.Oid);
                
                builder.Property(p => p.Oid).HasColumnName("Oid");
                builder.Property(p => p.OidDocumentoOrigem).HasColumnName("RDocDeOrigem");
                builder.Property(p => p.OidVendedor).HasColumnName("RVendedor");
                builder.Property(p => p.TipoVendedor).HasColumnName("TipoDeVendedor")
                    .HasConversion(to => (int)to, from => (TipoVendedor)from);
                builder.Property(p => p.Percentual).HasColumnName("Percentual");

            builder.HasOne(p => p.ContaAReceber).WithMany().HasForeignKey(p => p.OidDocumentoOrigem);

            // RVendedor holds the seller's PessoaOid, not its primary key. HasPrincipalKey makes
            // PessoaOid an alternate key, which must be unique among Vendedor rows.
            builder.HasOne(p => p.Vendedor).WithMany().HasPrincipalKey(p => p.PessoaOid).
                HasForeignKey(p => p.OidVendedor);

        }
    }
    
}
