/*
 * Maps the Obra entity to the Obra table for EF Core and sets its column names, text column types,
 * decimal precision and three required-or-optional references. Cliente, EnderecoEntregaCliente and
 * TipoImovel are each reached through a scalar foreign key on Obra, so those properties and the
 * navigations stay in step when the model is built.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Enterprise.Models.Configuration;

public class ObraConfiguration : IEntityTypeConfiguration<Obra>
{
    public void Configure(EntityTypeBuilder<Obra> builder)
    {
        builder.ToTable("Obra").HasKey(o => o.Id);
        builder.Property(o => o.Id).HasColumnName("Id");
        // The text properties are pinned to varchar, so EF Core does not pick its default Unicode
        // string type for these columns.
        builder.Property(o => o.Apelido).HasColumnName("Apelido").HasColumnType("varchar");
        builder.Property(o => o.CodigoVendedor).HasColumnName("CodigoVendedor").HasColumnType("varchar");
        builder.Property(o => o.DataCriacao).HasColumnName("DataCriacao");
        builder.Property(o => o.AreaTerreno).HasColumnName("AreaTerreno");
        builder.Property(o => o.AreaConstruida).HasColumnName("AreaConstruida");
        builder.Property(o => o.AreaReformada).HasColumnName("AreaReformada");
        builder.Property(o => o.Observacao).HasColumnName("Observacao").HasColumnType("varchar");
        builder.Property(o => o.CodigoRoteiro).HasColumnName("CodigoRoteiro").HasColumnType("varchar");
        builder.Property(o => o.StatusCadastro).HasColumnName("StatusCadastro").HasColumnType("varchar");
        builder.Property(o => o.DescricaoStatusCadastro).HasColumnName("DescricaoStatusCadastro").HasColumnType("varchar");
        builder.Property(o => o.CodigoVendedorVinculado).HasColumnName("CodigoVendedorVinculado").HasColumnType("varchar");
        builder.Property(o => o.ClienteOid).HasColumnName("OidCliente");
        builder.Property(o => o.EnderecoEntregaClienteOid).HasColumnName("OidEnderecoEntregaCliente");
        builder.Property(o => o.TipoImovelId).HasColumnName("IdTipoImovel");
        // Precision 15 with scale 2 keeps two decimal places and at most 13 digits before the
        // point, for example 1234567890123.45.
        builder.Property(o => o.PrevisaoCusto).HasColumnName("PrevisaoCusto").HasPrecision(15, 2);
        // WithMany() with no argument makes each of these relationships one-way: Obra has the
        // navigation, but the related entity exposes no collection of Obras.
        builder.HasOne(o => o.Cliente).WithMany().HasForeignKey(o => o.ClienteOid);
        builder.HasOne(o => o.EnderecoEntregaCliente).WithMany().HasForeignKey(o => o.EnderecoEntregaClienteOid);
        builder.HasOne(o => o.TipoImovel).WithMany().HasForeignKey(o => o.TipoImovelId);
    }
}
