/*
 * Maps DocumentoDeOrigem to DocDeOrigem and ties its r-prefixed id columns to lookup entities such
 * as situation, supplier, client, currencies, sender and recipient. No key is declared here, so EF
 * Core's key conventions apply. Scalar columns are mapped first. Then eleven optional many-to-one
 * relationships reuse those same Oid properties as foreign keys, so setting an Oid and setting its
 * navigation write the same column.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;


namespace Enterprise.Models.Configuration
{
    public class DocumentoDeOrigemConfiguration : IEntityTypeConfiguration<DocumentoDeOrigem>
    {
        public void Configure(EntityTypeBuilder<DocumentoDeOrigem> builder)
        {
            builder.ToTable("DocDeOrigem");

            // These four text columns are stored as varchar instead of the provider's default
            // string type.
            builder.Property(d => d.Serie).HasColumnName("Serie").HasColumnType("varchar");
            builder.Property(d => d.Formula).HasColumnName("Formula").HasColumnType("varchar");
            builder.Property(d => d.CodigoBarra).HasColumnName("CODIGOBARRA").HasColumnType("varchar");
            builder.Property(d => d.NotaFiscalEletronica).HasColumnName("NFELETRONICA").HasColumnType("varchar");
            builder.Property(d => d.SituacaoOid).HasColumnName("rSituacao");
            builder.Property(d => d.RepresentanteOid).HasColumnName("rRepresentante");
            builder.Property(d => d.FornecedorOid).HasColumnName("rFornecedor");
            builder.Property(d => d.FormaDePagarOid).HasColumnName("rFormaDePagar");
            builder.Property(d => d.TpoOid).HasColumnName("rTpo");
            builder.Property(d => d.Moeda2Oid).HasColumnName("rMoeda2");
            builder.Property(d => d.Moeda1Oid).HasColumnName("rMoeda1");
            builder.Property(d => d.DestinatarioOid).HasColumnName("rDestinatario");
            builder.Property(d => d.EmitenteOid).HasColumnName("rEmitente");
            builder.Property(d => d.TipoOid).HasColumnName("rTipo");
            builder.Property(d => d.ClienteOid).HasColumnName("rCliente");
            // EnderecoOid is only a column; unlike the other r-prefixed ids, it has no navigation
            // configured here.
            builder.Property(d => d.EnderecoOid).HasColumnName("rEndereco");
            builder.Property(d => d.Chegada).HasColumnName("Chegada");
            builder.Property(d => d.Emissao).HasColumnName("Emissao");
            builder.Property(d => d.ValorNaMoeda2).HasColumnName("ValorNaMoeda2");
            builder.Property(d => d.ValorNaMoeda1).HasColumnName("ValorNaMoeda1");
            // On write only true gives 1 and false gives 0. On read any nonzero int gives true, so
            // 1 and 2 both read true, unlike DestinoImovel.Inativo, where only 1 counts.
            builder.Property(d => d.Direto).HasColumnName("Direto")
                .HasConversion(
                    writeValue => (writeValue == true ? 1 : 0),
                    readValue => (bool?)(readValue != 0)
                );
                    
            builder.Property(d => d.StatusEmissao).HasColumnName("StatusEmissao");
            builder.Property(d => d.ValorDeducao).HasColumnName("ValorDeducao");
            builder.Property(d => d.Programacao).HasColumnName("Programacao");
            builder.Property(d => d.FonteReceitaId).HasColumnName("TwIdFonteReceita");

            // WithMany() with no argument gives the principal no collection back to documents.
            // IsRequired(false) lets SituacaoOid be null, so a document can exist without a
            // situation, and EF Core uses left joins when such navigations are included. The same
            // pattern repeats for every relationship below.
            builder.HasOne(x => x.Situacao)
                .WithMany()
                .HasForeignKey(x => x.SituacaoOid)
                .IsRequired(false);
            builder.HasOne(x => x.Representante)
                .WithMany()
                .HasForeignKey(x => x.RepresentanteOid)
                .IsRequired(false);
            builder.HasOne(x => x.Fornecedor)
                .WithMany()
                .HasForeignKey(x => x.FornecedorOid)
                .IsRequired(false);
            builder.HasOne(x => x.FormaDePagar)
                .WithMany()
                .HasForeignKey(x => x.FormaDePagarOid)
                .IsRequired(false);
            // Tpo (rTpo) and Tipo (rTipo) are two separate relationships on two separate columns.
            builder.HasOne(x => x.Tpo)
                .WithMany()
                .HasForeignKey(x => x.TpoOid)
                .IsRequired(false);
            builder.HasOne(x => x.Moeda1)
                .WithMany()
                .HasForeignKey(x => x.Moeda1Oid)
                .IsRequired(false);
            builder.HasOne(x => x.Moeda2)
                .WithMany()
                .HasForeignKey(x => x.Moeda2Oid)
                .IsRequired(false);
            builder.HasOne(x => x.Destinatario)
                .WithMany()
                .HasForeignKey(x => x.DestinatarioOid)
                .IsRequired(false);
            builder.HasOne(x => x.Emitente)
                .WithMany()
                .HasForeignKey(x => x.EmitenteOid)
                .IsRequired(false);
            builder.HasOne(x => x.Tipo)
                .WithMany()
                .HasForeignKey(x => x.TipoOid)
                .IsRequired(false);
            builder.HasOne(x => x.Cliente)
                .WithMany()
                .HasForeignKey(x => x.ClienteOid)
                .IsRequired(false);
        }
    }
}
