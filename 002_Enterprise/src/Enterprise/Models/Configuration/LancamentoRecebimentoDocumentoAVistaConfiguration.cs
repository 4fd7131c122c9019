/*
 * Maps the cash-entry record LancamentoRecebimentoDocumentoAVista onto the LanChecCxa table for
 * Entity Framework Core, giving almost every property a short legacy column name. The issuer and
 * bank text columns are set to varchar, three boolean flags are stored as integers through value
 * converters, and each entry is linked to a VendaRegistradaCaixa through its NumeroOrdem. EF Core
 * runs Configure while it builds the model, so these mappings shape every query and save of this
 * entity.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;


namespace Enterprise.Models.Configuration
{
    public class LancamentoRecebimentoDocumentoAVistaConfiguration : IEntityTypeConfiguration<LancamentoRecebimentoDocumentoAVista>
    {
        public void Configure(EntityTypeBuilder<LancamentoRecebimentoDocumentoAVista> builder)
        {
            // Id alone identifies a row, so two entries with the same Id cannot both be tracked or
            // inserted.
            builder.ToTable("LanChecCxa").HasKey(a => a.Id);
            builder.Property(a => a.Id).HasColumnName("IdLanChec");
            builder.Property(a => a.NomeEmitente).HasColumnName("NomeEmitente").HasColumnType("varchar");
            builder.Property(a => a.NumeroOrdem).HasColumnName("NumOrd");
            builder.Property(a => a.NumeroBanco).HasColumnName("NumeroBanco").HasColumnType("varchar");
            builder.Property(a => a.NumeroAgencia).HasColumnName("NumeroAgencia").HasColumnType("varchar");
            builder.Property(a => a.NumeroConta).HasColumnName("NumeroConta").HasColumnType("varchar");
            builder.Property(a => a.OidCaixa).HasColumnName("LocalPorta");
            builder.Property(a => a.OidContaContabil).HasColumnName("Conta");
            builder.Property(a => a.OidDocumento).HasColumnName("Documen");
            builder.Property(a => a.NumeroDocumentoPagamento).HasColumnName("NumDocPag");
            builder.Property(a => a.Historico).HasColumnName("Hist1");
            builder.Property(a => a.IntegracaoCentroCusto).HasColumnName("Cus");
            builder.Property(a => a.Tpo).HasColumnName("Tpo");
            builder.Property(a => a.DataLancamento).HasColumnName("DataLanc");
            builder.Property(a => a.Moeda).HasColumnName("Moeda");
            builder.Property(a => a.ValorLancamento).HasColumnName("ValLanc");
            builder.Property(a => a.TipoLancamento).HasColumnName("TipoLanc");
            builder.Property(a => a.CpfCnpjEmitente).HasColumnName("CpfCnpjEmitente");
            builder.Property(a => a.CodigoBarraCheque).HasColumnName("Cmc7");
            builder.Property(a => a.NumeroCheque).HasColumnName("NumeroCheque");
            // Integrado is stored as an integer flag: true is written as 1 and anything else as 0.
            // On reading, any nonzero value, such as 2 or -1, becomes true. Provisionado and
            // Atualizado below use the same pair of conversions.
            builder.Property(a => a.Integrado).HasColumnName("Integrado")
                .HasConversion(
                    to => to == true ? 1 : 0,
                    from => from != 0);
            builder.Property(a => a.DataDisponibilidade).HasColumnName("DataDisp");
            builder.Property(a => a.Codigo).HasColumnName("Codigo");
            builder.Property(a => a.Filial).HasColumnName("Filial");
            builder.Property(a => a.Provisionado).HasColumnName("Provis")
                .HasConversion(
                    to => to == true ? 1 : 0,
                    from => from != 0);
            builder.Property(a => a.NumeroDocumento).HasColumnName("NumDoc");
            builder.Property(a => a.Atualizado).HasColumnName("Atualiz")
                .HasConversion(
                    to => to == true ? 1 : 0,
                    from => from != 0);
            builder.Property(a => a.NumeroOrdemRegistroFilial).HasColumnName("NumOrdFis");
            builder.Property(a => a.ImpoGer).HasColumnName("ImpoGer");
            builder.Property(a => a.NumeroPedido).HasColumnName("NumPed");
            builder.Property(a => a.QuantidadeParcelas).HasColumnName("QuantParcela");
            builder.Property(a => a.CodUtil).HasColumnName("CodUtil");
            builder.Property(a => a.NumeroOrdemDevolucao).HasColumnName("NumOrdDev");
            builder.Property(a => a.OidPrevisaoPedido).HasColumnName("RItemPrev");
            builder.Property(a => a.OidRecebimentoDeTerceiros).HasColumnName("RRecebimentoDeTerceiros");


           // Each entry points to one VendaRegistradaCaixa through NumeroOrdem, which is both the
           // stored NumOrd value and the foreign key. WithMany() takes no argument, so the sale
           // has no collection leading back to its entries, and many entries may share one
           // NumeroOrdem.
           builder.HasOne(e => e.VendaRegistradaCaixa).WithMany().HasForeignKey(e => e.NumeroOrdem);

        }
    }
}
