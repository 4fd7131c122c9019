/*
 * Maps the message dispatch control entity to table msg.ControleMensageria. It names every column
 * explicitly and fixes its SQL Server type. The database fills Id, CriadoEm, Status and Tentativas
 * when an insert leaves them out, and a check constraint limits Status to a fixed set of values.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Enterprise.Models.Configuration
{
    public class ControleMensageriaConfiguration : IEntityTypeConfiguration<ControleMensageria>
    {
        public void Configure(EntityTypeBuilder<ControleMensageria> builder)
        {

            builder.ToTable("ControleMensageria", "msg", tableBuilder => 
            {
                // Any new status value must also be added to this list, or inserts and updates
                // that use it fail at the database. The EM_FILA default set below is in the list.
                tableBuilder.HasCheckConstraint("CK_ControleMensageria_Status", "[Status] IN ('EM_FILA', 'ENFILEIRADO', 'ERRO_CADASTRO', 'ERRO_APLICACAO', 'ERRO_ENVIO_MENSAGEM', 'ENVIADO', 'ENTREGUE', 'LIDO', 'CANCELADO', 'REPROCESSAR')");
            });

            builder.HasKey(a => a.Id);

            // The identity starts at 1 and grows by 1, so the database assigns Id on insert.
            builder.Property(a => a.Id).HasColumnName("ID").UseIdentityColumn(1, 1);
            builder.Property(a => a.OidUsuario).HasColumnName("OidUsuario").IsRequired();
            // GETDATE() is the database server's local time. It is used when EF leaves the column
            // out of the insert because the property still holds its CLR default.
            builder.Property(a => a.CriadoEm).HasColumnName("CriadoEm").HasDefaultValueSql("GETDATE()").IsRequired();
            builder.Property(a => a.Canal).HasColumnName("Canal").HasColumnType("varchar(150)").HasMaxLength(150).IsRequired();
            builder.Property(a => a.PayloadEnvio).HasColumnName("PayloadEnvio").HasColumnType("nvarchar(max)").IsRequired();
            builder.Property(a => a.RetornoRequisicao).HasColumnName("RetornoRequisicao").HasColumnType("nvarchar(max)").IsRequired();
            // If Status still holds its CLR default at insert, EF omits the column and the
            // database stores EM_FILA.
            builder.Property(a => a.Status).HasColumnName("Status").HasColumnType("varchar(100)").HasMaxLength(100).HasDefaultValue("EM_FILA").IsRequired();
            builder.Property(a => a.IdEvento).HasColumnName("IDEvento").IsRequired();
            builder.Property(a => a.IdModeloMensagem).HasColumnName("IDModeloMensagem").IsRequired();
            builder.Property(a => a.EnviadoEm).HasColumnName("EnviadoEm");
            builder.Property(a => a.EntregueEm).HasColumnName("EntregueEm");
            builder.Property(a => a.Tentativas).HasColumnName("Tentativas").HasDefaultValue(0).IsRequired();
            builder.Property(a => a.PayloadEntradaItem).HasColumnName("PayloadEntradaItem").HasColumnType("nvarchar(max)").IsRequired();
            builder.Property(a => a.Observacao).HasColumnName("Observacao").HasColumnType("nvarchar(500)").HasMaxLength(500);
            
        }
    }
}
