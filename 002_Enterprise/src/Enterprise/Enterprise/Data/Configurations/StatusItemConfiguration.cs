/*
 * Maps StatusItem onto the StatusDoItem table with Oid as primary key. The user, status and item
 * ids map to the RUsuario, RStatus and RItem columns, and Mudanca keeps its own name. Only the key
 * and column names are set.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Enterprise.Models.Configuration
{
  public class StatusItemConfiguration : IEntityTypeConfiguration<StatusItem>
  {
    public void Configure(EntityTypeBuilder<StatusItem> builder)
    {
      builder.ToTable("StatusDoItem").HasKey(p => p.Oid);
      builder.Property(d => d.Oid).HasColumnName("Oid");
      builder.Property(d => d.OidUsuario).HasColumnName("RUsuario");
      builder.Property(d => d.OidStatus).HasColumnName("RStatus");
      builder.Property(d => d.OidItem).HasColumnName("RItem");
      builder.Property(d => d.Mudanca).HasColumnName("Mudanca");
    }
  }
}
