/*
 * Maps the Excluido entity onto the EXCLUIDO table with Oid as the key, and gives each property
 * its upper-case column name, such as CID for ClasseOid or RAPLICATIVO for AplicativoOid.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Enterprise.Models.Configuration
{
    public class ExcluidoConfiguration : IEntityTypeConfiguration<Excluido>
    {
        public void Configure(EntityTypeBuilder<Excluido> builder)
        {
            builder.ToTable("EXCLUIDO")
                   .HasKey(a => a.Oid);

            builder.Property(a => a.Oid).HasColumnName("OID");
            builder.Property(a => a.ClasseOid).HasColumnName("CID");
            builder.Property(a => a.AplicativoOid).HasColumnName("RAPLICATIVO");
            builder.Property(a => a.ExcluidoPor).HasColumnName("EXCLUIDOPOR");
            // ExcluidoPor and ExcluidoEm get no required or type settings here, so their
            // nullability and SQL types follow the CLR property types.
            builder.Property(a => a.ExcluidoEm).HasColumnName("EXCLUIDOEM");
            builder.Property(a => a.Nome).HasColumnName("NOME").HasColumnType("varchar");
            builder.Property(a => a.Codigo).HasColumnName("CODIGO");

        }
    }
}
