/*
 * Maps the EventoMensageria entity for EF Core onto the EventoMensageria table in the msg schema,
 * and EF Core calls Configure when this configuration is applied to the model builder. The mapping
 * sets column names, lengths of 150 and NOT NULL rules, and stores five bool flags as tinyint. SQL
 * Server generates the ID and both timestamps, and unique indexes on NomeInterno and Nome reject
 * duplicate names.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Enterprise.Models.Configuration
{
    public class EventoMensageriaConfiguration : IEntityTypeConfiguration<EventoMensageria>
    {
        public void Configure(EntityTypeBuilder<EventoMensageria> builder)
        {
            builder.ToTable("EventoMensageria", "msg")
                .HasKey(a => a.Id);

            // UseIdentityColumn(1, 1) makes ID a SQL Server identity with seed 1 and increment 1,
            // so the first row gets 1 and the next 2, and EF Core reads the value back after
            // SaveChanges.
            builder.Property(a => a.Id)
                .HasColumnName("ID")
                .UseIdentityColumn(1, 1);

            builder.Property(a => a.NomeInterno)
                .HasColumnName("NomeInterno")
                .HasMaxLength(150)
                .IsRequired();

            builder.Property(a => a.Nome)
                .HasColumnName("Nome")
                .HasMaxLength(150)
                .IsRequired();

            // Each flag converter writes true as 1 and false as 0; on reading only 1 becomes true,
            // so a stored 2 or any other byte loads as false. The four flags below repeat the same
            // pair.
            builder.Property(a => a.EnviarEmail)
                .HasColumnName("EnviarEmail")
                .HasColumnType("tinyint")
                .HasConversion(v => v ? (byte)1 : (byte)0, v => v == 1)
                .IsRequired();

            builder.Property(a => a.EnviarWhatsapp)
                .HasColumnName("EnviarWhatsapp")
                .HasColumnType("tinyint")
                .HasConversion(v => v ? (byte)1 : (byte)0, v => v == 1)
                .IsRequired();

            builder.Property(a => a.EnviarNotificacao)
                .HasColumnName("EnviarNotificacao")
                .HasColumnType("tinyint")
                .HasConversion(v => v ? (byte)1 : (byte)0, v => v == 1)
                .IsRequired();

            builder.Property(a => a.Interno)
                .HasColumnName("Interno")
                .HasColumnType("tinyint")
                .HasConversion(v => v ? (byte)1 : (byte)0, v => v == 1)
                .IsRequired();

            builder.Property(a => a.Ativo)
                .HasColumnName("Ativo")
                .HasColumnType("tinyint")
                .HasConversion(v => v ? (byte)1 : (byte)0, v => v == 1)
                .IsRequired();

            // These two time columns have no IsRequired, so whether they allow NULL follows the
            // CLR property types.
            builder.Property(a => a.HoraSilencioInicio)
                .HasColumnName("HoraSilencioInicio")
                .HasColumnType("time");

            builder.Property(a => a.HoraSilencioFim)
                .HasColumnName("HoraSilencioFim")
                .HasColumnType("time");

            builder.Property(a => a.MaximoTentativas)
                .HasColumnName("MaximoTentativas")
                .IsRequired();

            builder.Property(a => a.OidUsuario)
                .HasColumnName("OidUsuario")
                .IsRequired();

            // EF Core leaves this column out of the INSERT while the property holds its CLR
            // default, so SQL Server fills it with GETDATE(). A value set in code is sent as is,
            // and this mapping does not refresh it on update.
            builder.Property(a => a.CriadoEm)
                .HasColumnName("CriadoEm")
                .HasDefaultValueSql("GETDATE()")
                .IsRequired();

            builder.Property(a => a.AtualizadoEm)
                .HasColumnName("AtualizadoEm")
                .HasDefaultValueSql("GETDATE()")
                .IsRequired();

            // Índices únicos
            builder.HasIndex(a => a.NomeInterno)
                .IsUnique()
                .HasDatabaseName("UX_EventoMensageria_NomeInterno");

            // Because of this index and the one above, saving a row whose NomeInterno or Nome
            // already exists fails in the database during SaveChanges.
            builder.HasIndex(a => a.Nome)
                .IsUnique()
                .HasDatabaseName("UX_EventoMensageria_Nome");

        }
    }
}
