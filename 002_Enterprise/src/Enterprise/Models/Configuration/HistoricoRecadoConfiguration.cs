/*
 * Maps HistoricoRecado onto the HistoricoRecado table with EF Core's fluent API. Configure gives
 * each property an explicit column name, caps one text column at 254 characters and links each row
 * one-to-one to an Item. Reference columns carry an R prefix, for example ItemOid in RITEM.
 */
using Enterprise.Models;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Enterprise.Models.Configuration
{
    public class HistoricoRecadoConfiguration : IEntityTypeConfiguration<HistoricoRecado>
    {
        public void Configure(EntityTypeBuilder<HistoricoRecado> builder)
        {
            // Oid is the key, and its column name OID is set further down. The fluent calls only
            // add to the model, so their order does not matter.
            builder.ToTable("HistoricoRecado").HasKey(c => c.Oid);

            builder.Property(c => c.ItemOid).HasColumnName("RITEM");
            builder.Property(c => c.CategoriaOid).HasColumnName("RCATEGORIA");
            builder.Property(c => c.CriadoPorOid).HasColumnName("RCRIADOPOR");
            builder.Property(c => c.LidoPorOid).HasColumnName("RLIDOPOR");
            builder.Property(c => c.Assunto).HasColumnName("ASSUNTO");
            builder.Property(c => c.Texto).HasColumnName("TEXTO");
            builder.Property(c => c.Contato).HasColumnName("CONTATO");
            builder.Property(c => c.TelefoneContato).HasColumnName("TELEFONECONTATO");
            builder.Property(c => c.DataCriacao).HasColumnName("DATACRIACAO");
            builder.Property(c => c.DataLeitura).HasColumnName("DATALEITURA");
            builder.Property(c => c.Oid).HasColumnName("OID");
            builder.Property(c => c.IdentificadorAcessoExterno).HasColumnName("IDENTIFICADORACESSOEXTERNO");

            // These columns belong to the same table as the fields above, so every HistoricoRecado
            // row reads and writes them.
            builder.Property(f => f.FornecedorOid).HasColumnName("RFORNECEDOR");
            builder.Property(f => f.Validade).HasColumnName("VALIDADE");
            builder.Property(f => f.FormaDePagarOid).HasColumnName("RFORMADEPAGAR");
            builder.Property(f => f.ValorFrete).HasColumnName("VALORFRETE");
            builder.Property(f => f.ValorOutrasDespesas).HasColumnName("VALOROUTRASDESPESAS");
            builder.Property(f => f.Encerrado).HasColumnName("ENCERRADO");

            // The property and column names differ: ObservacaoRascunho is stored in OBSERVACAO.
            builder.Property(c => c.ObservacaoRascunho).HasColumnName("OBSERVACAO").HasMaxLength(254);

            // WithOne() takes no argument, so Item has no navigation back. As a one-to-one foreign
            // key, ItemOid is unique, so two rows cannot point to the same Item.Oid.
            builder.HasOne(e => e.Item)
                   .WithOne()
                   .HasForeignKey<HistoricoRecado>(h => h.ItemOid)
                   .HasPrincipalKey<Item>(i => i.Oid);
        }
    }

}
