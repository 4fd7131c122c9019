/*
 * Maps card transactions onto the TransacaoCartao table with Item as the primary key. Many
 * property names differ from their columns, so queries written in SQL must use the column names.
 */
using Enterprise.Models;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Enterprise.Models.Configuration
{
    public class TransacaoCartaoConfiguration : IEntityTypeConfiguration<TransacaoCartao>
    {
        public void Configure(EntityTypeBuilder<TransacaoCartao> builder)
        {
            builder.ToTable("TransacaoCartao")
                .HasKey(p => p.Item);

            builder.Property(p => p.Item).HasColumnName("Item");
            // The property is NumeroOrdem but the column is NumOrd. In the same way,
            // NumeroParcelas is stored in NumParc and ValorTransacao in ValPrev.
            builder.Property(p => p.NumeroOrdem).HasColumnName("NumOrd");
            builder.Property(p => p.Data).HasColumnName("Data");
            builder.Property(p => p.NumeroParcelas).HasColumnName("NumParc");
            builder.Property(p => p.ValorTransacao).HasColumnName("ValPrev");
            builder.Property(p => p.OidAdministradora).HasColumnName("OidAdministradora");
            builder.Property(p => p.Ativa).HasColumnName("Ativa");
            builder.Property(p => p.Estabelecimento).HasColumnName("Estabelecimento");
            // OidPrevisaoPedido reads the RItemPrevCli column, while RItemPrevCliConf keeps its
            // own name, so the two similar columns are reached through differently named
            // properties.
            builder.Property(p => p.OidPrevisaoPedido).HasColumnName("RItemPrevCli");
            builder.Property(p => p.RItemPrevCliConf).HasColumnName("RItemPrevCliConf");
            // The administrator's commission percentage is stored in PercAdm, and the acquirer's
            // NSU in Nsu_Administradora.
            builder.Property(p => p.PercentualComissaoAdministradora).HasColumnName("PercAdm");
            builder.Property(p => p.Filial).HasColumnName("Filial");
            builder.Property(p => p.Caixa).HasColumnName("Caixa");
            builder.Property(p => p.AtualizadoEm).HasColumnName("AtualizadoEm");
            builder.Property(p => p.NsuAdministradora).HasColumnName("Nsu_Administradora");
            builder.Property(p => p.Autorizacao).HasColumnName("Autorizacao");
            builder.Property(p => p.Terminal).HasColumnName("Terminal");

        }
    }
}
