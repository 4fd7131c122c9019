/*
 * Maps message templates onto table ModeloMensagem in schema msg on SQL Server. The mapping adds
 * an identity key, timestamps filled by the database, an active flag backed by tinyint, and a
 * unique index that allows one template per branch and event.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Enterprise.Models.Configuration
{
    public class ModeloMensagemConfiguration : IEntityTypeConfiguration<ModeloMensagem>
    {
        public void Configure(EntityTypeBuilder<ModeloMensagem> builder)
        {

            builder.ToTable("ModeloMensagem", "msg")
                   .HasKey(a => a.Id);            

            // The identity starts at 1 and steps by 1, so the database assigns Id on insert and EF
            // Core reads it back into the entity.
            builder.Property(a => a.Id)
                   .HasColumnName("ID")
                   .UseIdentityColumn(1, 1);

            builder.Property(a => a.OidUsuario)
                   .HasColumnName("OidUsuario")
                   .IsRequired();

            // GETDATE() is used only when EF Core inserts the row with this property left at its
            // CLR default; a value set in code is sent as is.
            builder.Property(a => a.DataCriacao)
                   .HasColumnName("CriadoEm")
                   .HasDefaultValueSql("GETDATE()")
                   .IsRequired();

            // The default acts on insert only, so AtualizadoEm changes on update only if code sets
            // it.
            builder.Property(a => a.DataAtualizacao)
                   .HasColumnName("AtualizadoEm")
                   .HasDefaultValueSql("GETDATE()")
                   .IsRequired();

            builder.Property(a => a.codigoFilial)
                   .HasColumnName("CodigoFilial")
                   .HasMaxLength(2)
                   .IsRequired();

            builder.Property(a => a.IdEvento)
                   .HasColumnName("IDEvento")
                   .IsRequired(false);

            builder.Property(a => a.Assunto)
                   .HasColumnName("Assunto")
                   .HasMaxLength(150)
                   .IsRequired();

            builder.Property(a => a.TextoMensagem)
                   .HasColumnName("Texto")
                   .IsRequired();
            
            // Stored as tinyint, true is written as 1 and false as 0. When a row is read, only 1
            // yields true, so a stored 2 reads back as false.
            builder.Property(a => a.Ativo)
                  .HasColumnName("Ativo")
                  .HasColumnType("tinyint")
                  .HasConversion(
                  v => v ? (byte)1 : (byte)0,   // bool -> tinyint
                  v => v == 1                   // tinyint -> bool
                  )
                  .IsRequired();

            // SQL Server rejects a second row with the same CodigoFilial and IDEvento, for example
            // two templates for branch "01" and event 5.
            builder.HasIndex(a => new { a.codigoFilial, a.IdEvento })
                   .IsUnique()
                   .HasDatabaseName("UX_ModeloMensagem_CodigoFilial_IDEvento");           

        }
    }
}
