/*
 * Maps SubCategoriaECommerce onto the SUBCATEGORIA_ECOMMERCE table for Entity Framework Core, with
 * Id as primary key and each property bound to an explicit upper-case column name; EF Core applies
 * it while building the model.
 */
using Microsoft.EntityFrameworkCore;

namespace Enterprise.Models.Configuration
{

    public class SubCategoriaECommerceConfiguration : IEntityTypeConfiguration<SubCategoriaECommerce>
    {
        public void Configure(Microsoft.EntityFrameworkCore.Metadata.Builders.EntityTypeBuilder<SubCategoriaECommerce> builder)
        {
            builder.ToTable<SubCategoriaECommerce>("SUBCATEGORIA_ECOMMERCE");

            builder.HasKey(d => d.Id);

            // PROPRIEDADES

            builder.Property(d => d.Id)
                .HasColumnName("ID");

            builder.Property(d => d.Codigo)
                .HasColumnName("CODIGO");

            builder.Property(d => d.Nome)
                .HasColumnName("NOME")
                .HasColumnType("varchar");


            // PlataformaECommerceOid is mapped only as a scalar column; no navigation or
            // relationship is declared for it here.
            builder.Property(f => f.PlataformaECommerceOid)
                .HasColumnName("RPLATAFORMA");

        }
    }

}
