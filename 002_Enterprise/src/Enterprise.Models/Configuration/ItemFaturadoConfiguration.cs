/*
 * Maps ItemFaturado to the ItemFaturado table, with a composite key and column names that differ
 * from the property names. Two properties go through value conversions to match the column types.
 * Two many-to-one links, to Pedido and to Carga, use the order number and the load number as
 * foreign keys.
 */
using Enterprise.Models;
using Microsoft.EntityFrameworkCore;
using System;
using System.Linq;


namespace Enterprise.Models.Configuration
{
    public class ItemFaturadoConfiguration : IEntityTypeConfiguration<ItemFaturado>
    {

        public void Configure(Microsoft.EntityFrameworkCore.Metadata.Builders.EntityTypeBuilder<ItemFaturado> builder)
        {
            // The key pairs Item with DataReserva, so the same item number may appear once per
            // reservation timestamp.
            builder.ToTable("ItemFaturado").HasKey(a => new {a.Item, a.DataReserva});

            builder.Property(a => a.Item).HasColumnName("Item");
            builder.Property(a => a.NumeroPedido).HasColumnName("Pedido");
            builder.Property(a => a.CodigoFilial).HasColumnType("varchar").HasColumnName("FILIAL");
            builder.Property(a => a.CodigoProduto).HasColumnType("varchar").HasColumnName("CodPro");
            builder.Property(a => a.Usuario).HasColumnType("varchar").HasColumnName("Usuario");
            builder.Property(a => a.Estacao).HasColumnType("varchar").HasColumnName("Estacao");
            // NumeroCarga is stored in NUMEROLISTA and also serves as the foreign key for the
            // Carga navigation.
            builder.Property(a => a.NumeroCarga).HasColumnName("NUMEROLISTA");
            builder.Property(a => a.DataReserva).HasColumnName("Reservado");
            builder.Property(a => a.SituacaoManutencao).HasColumnName("SITMANUT");
            builder.Property(a => a.DataCancelamento).HasColumnName("Cancelado");
            builder.Property(a => a.DataFaturamento).HasColumnName("Faturado");
            builder.Property(a => a.UsuarioAlterouSitucaoManutencao).HasColumnName("USUARIOALTEROUSITMANUT");
            builder.Property(a => a.EstacaoAlterouSitucaoManutencao).HasColumnName("ESTACAOALTEROUSITMANUT");
            builder.Property(a => a.ProgramaAlterouSitucaoManutencao).HasColumnName("PROGRAMAALTEROUSITMANUT");
            builder.Property(a => a.DataAlterouSitucaoManutencao).HasColumnName("DATAALTEROUSITMANUT");
            builder.Property(a => a.Quantidade).HasColumnName("Quant");
            builder.Property(a => a.OrdemEntrega).HasColumnName("ORDEMENTREGA");
            builder.Property(a => a.CargaRoteirizador).HasColumnName("CARGAROTEIRIZADOR");
            // A null flag is written as 0, just like false, so null does not survive a save. On
            // read, only 1 becomes true and every other value becomes false.
            builder.Property(a => a.ViagemIniciada).HasColumnName("ViagemIniciada").HasConversion(to => (byte)((to??false) ? 1 : 0), from => from == 1);
            // The integer is stored as a decimal. Decimal.ToInt32 truncates toward zero on read,
            // so 12.7 comes back as 12, and it throws OverflowException outside the int range.
            builder.Property(a => a.Roteirizador).HasColumnName("Roteirizador").HasConversion(writeValue => (Decimal)writeValue, readValue => Decimal.ToInt32(readValue));
            
            // NumeroPedido holds the foreign key for Pedido. As with Carga, WithMany() gives the
            // principal side no collection.
            builder.HasOne(e => e.Pedido)
                .WithMany()
                .HasForeignKey(e => e.NumeroPedido);
                
            builder.HasOne(e => e.Carga)
                .WithMany()
                .HasForeignKey(e => e.NumeroCarga);
        }
        
    }
}
