/*
 * Maps the Pedido entity onto the PEDICLICAD table for Entity Framework Core. It makes
 * NumeroPedido the primary key, pins each listed property to an explicit column name, forces
 * several string columns to the varchar store type and converts the Empenho flag between a bool
 * and a decimal column. It then declares how an order relates to its complement, origin deposit,
 * seller, items and delivery forecasts. The class keeps no state of its own: EF Core calls
 * Configure while building the model, and the mapping built here is what queries and saves of
 * Pedido use afterwards.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
namespace Enterprise.Models.Configuration;

/// <summary>
/// Implementing IEntityTypeConfiguration keeps the whole Pedido mapping in one class that can be
/// applied to the model builder instead of being written inline in the context.
/// </summary>
public class PedidoConfiguration : IEntityTypeConfiguration<Pedido>
{
    public void Configure(EntityTypeBuilder<Pedido> builder)
    {
        // The key is declared by property here, and its column name NumPed is set further down.
        // The builder gathers the whole configuration before the model is finalized, so the order
        // of these calls does not matter. As the only key, NumeroPedido identifies each tracked
        // order, so two instances with the same number in one context conflict.
        builder.ToTable("PEDICLICAD")
           .HasKey(d => d.NumeroPedido);

        // Each Property call pins the column name explicitly, so renaming a C# property leaves the
        // stored column unchanged. Every name must match an existing column of PEDICLICAD,
        // including any letter case the database distinguishes.
        builder.Property(d => d.Apelido)
                .HasColumnName("Apelido");
        builder.Property(d => d.ArquivoCDL)
                .HasColumnName("ARQUIVOCDL");
        builder.Property(d => d.Atuarec)
                .HasColumnName("atuarec");
        // HasColumnType varchar replaces the provider's default store type for this property. That
        // matters for schema generation and for how EF types the parameters it binds to this
        // column.
        builder.Property(d => d.BairroCliente)
                .HasColumnName("bairrcli")
                .HasColumnType("varchar");
        builder.Property(d => d.CepCliente)
                .HasColumnName("cepcli")
                .HasColumnType("varchar");
        builder.Property(d => d.CidadeCliente)
                .HasColumnName("cidadcli")
                .HasColumnType("varchar");
        builder.Property(d => d.ClienteContribuinteICMS)
                .HasColumnName("ContribClie");
        // ClienteOid is stored in CodClie, but this method configures no relationship on it. Here
        // it is a plain value with no navigation to a client.
        builder.Property(d => d.ClienteOid)
                .HasColumnName("CodClie");
        builder.Property(d => d.Codforout)
                .HasColumnName("codforout");
        // CodigoDepositoOrigem is also the foreign key of the DepositoOrigem relationship
        // configured near the end. Changing its column or type changes that navigation as well.
        builder.Property(d => d.CodigoDepositoOrigem)
                .HasColumnName("DepOrigem")
                .HasColumnType("varchar");
        builder.Property(d => d.CodigoEnderecoCobranca)
                .HasColumnName("codendcob");
        builder.Property(d => d.CodigoEnderecoEntrega)
                .HasColumnName("codendent");
        builder.Property(d => d.CodigoFilialPedidoTransferencia)
                .HasColumnName("filialcli");
        builder.Property(d => d.CodigoMensagem)
                .HasColumnName("CodMens");
        builder.Property(d => d.CodigoRoteiro)
                .HasColumnName("codrote");
        builder.Property(d => d.CodigoSenhaLiberacaoClienteAtraso)
                .HasColumnName("libatra");
        builder.Property(d => d.CodigoSenhaLiberacaoClienteBloqueado)
                .HasColumnName("libbloq");
        builder.Property(d => d.CodigoSenhaLiberacaoCredito)
                .HasColumnName("libcred");
        builder.Property(d => d.CodigoSenhaLiberacaoDesconto)
                .HasColumnName("libdesc");
        builder.Property(d => d.CodigoSenhaLiberacaoFormaPagamento)
                .HasColumnName("libform");
        builder.Property(d => d.CodigoSenhaLiberacaoLimiteCredito)
                .HasColumnName("liblimi");
        builder.Property(d => d.CodigoTransportadora)
                .HasColumnName("codtran");
        builder.Property(d => d.CodigoTransportadora2)
                .HasColumnName("codtran2");
        builder.Property(d => d.CodigoTratamentoListaPreco)
                .HasColumnName("codlis");
        // CodigoVendedor doubles as the foreign key for the Vendedor navigation declared below.
        builder.Property(d => d.CodigoVendedor)
                .HasColumnName("Codvend")
                .HasColumnType("varchar");
        builder.Property(d => d.ComplementoCliente)
            .HasColumnName("COMPLCLI");
        builder.Property(d => d.CondicaoPagamento)
                .HasColumnName("condpag");

        builder.Property(d => d.CondicaoPagamentoPosterior)
            .HasColumnName("condpagposterior");

        builder.Property(d => d.Contato)
            .HasColumnName("contato");

        builder.Property(d => d.Contrato)
            .HasColumnName("CONTRATO");

        builder.Property(d => d.CpfCnpjCliente)
            .HasColumnName("cgccli")
            .HasColumnType("varchar");

        builder.Property(d => d.Cqualidade)
            .HasColumnName("Cqualidade");

        builder.Property(d => d.DataAtualizacaoValor)
            .HasColumnName("dataatu");

        builder.Property(d => d.DataPedido)
            .HasColumnName("DtPedido");

        builder.Property(d => d.DataPrevisaoEntrega)
            .HasColumnName("dtprevent");

        builder.Property(d => d.DataPrimeiroPagamento)
            .HasColumnName("dtpripag");

        builder.Property(d => d.Desconto)
            .HasColumnName("desconto");

        builder.Property(d => d.Desmembrado)
            .HasColumnName("desmembrado");

        builder.Property(d => d.Destino)
            .HasColumnName("destino");

        builder.Property(d => d.DtValidade)
            .HasColumnName("dtvalidade");

        // The model holds a bool while the column holds a number, so EF runs this converter in
        // both directions. On write, true is stored as 1 and false as 0. On read, 1 gives true and
        // any other number gives false, for example 0 or 2. Code that tests Empenho therefore
        // cannot tell a stored 0 from any other value that is not 1.
        builder.Property(d => d.Empenho)
            .HasColumnName("empenho")
            .HasConversion(
                to => to.HasValue && to.Value ? (decimal?)1 : (decimal?)0,
                from => from.HasValue ? (bool?)(from == 1) : null);

        builder.Property(d => d.EnderecoCliente)
            .HasColumnName("endercli")
            .HasColumnType("varchar");

        builder.Property(d => d.EnderecoFatura)
            .HasColumnName("ENDERECOFATURA");

        builder.Property(d => d.Etapa)
            .HasColumnName("Etapa");

        builder.Property(d => d.FatorEmpresa)
            .HasColumnName("FatorEmpresa");

        builder.Property(d => d.Filial)
            .HasColumnName("Filial")
            .HasColumnType("varchar");

        builder.Property(d => d.FilialVenda)
            .HasColumnName("FilialVend");

        builder.Property(d => d.FlagEmit)
            .HasColumnName("FlagEmit");

        builder.Property(d => d.FreteOrcamento)
            .HasColumnName("FreteOrc");

        builder.Property(d => d.HoraPedido)
            .HasColumnName("horaped");

        builder.Property(d => d.InscricaoEstadualCliente)
            .HasColumnName("inscli");

        builder.Property(d => d.Inscsufracli)
            .HasColumnName("inscsufracli");

        builder.Property(d => d.LibFrete)
            .HasColumnName("LIBFRETE");

        builder.Property(d => d.LibMarkmin)
            .HasColumnName("libmarkmin");

        builder.Property(d => d.LibPrazoMedio)
            .HasColumnName("LIBPRAZOMEDIO");

        builder.Property(d => d.LibTpDoc)
            .HasColumnName("LIBTPDOC");

        builder.Property(d => d.MoedaCorrecaoValor)
            .HasColumnName("moedcor");

        builder.Property(d => d.NaoAprovado)
            .HasColumnName("naoaprov");

        builder.Property(d => d.NumeroCliente)
            .HasColumnName("NumClie")
            .HasColumnType("varchar");

        builder.Property(d => d.NumeroFrete)
            .HasColumnName("numfrete");

        builder.Property(d => d.NumeroOrcamento)
            .HasColumnName("numorc");

        builder.Property(d => d.NumeroOrdem)
            .HasColumnName("numord");

        // This is the key column. The complement, the items and the forecasts below refer to it
        // through their own NumeroPedido properties.
        builder.Property(d => d.NumeroPedido)
            .HasColumnName("NumPed");

        builder.Property(d => d.NumeroPedidoFilial)
            .HasColumnName("numpedfil");

        builder.Property(d => d.NumeroRomaneio)
            .HasColumnName("numrom");

        // Observacao and Observacoes are separate properties stored in two different columns,
        // observ and obs. Changing one does not affect the other.
        builder.Property(d => d.Observacao)
            .HasColumnName("observ");

        builder.Property(d => d.Observacoes)
            .HasColumnName("obs");

        builder.Property(d => d.OidContato)
            .HasColumnName("oidcontato");

        builder.Property(d => d.OidRevenda)
            .HasColumnName("oidrevenda");

        builder.Property(d => d.OrdemProduto)
            .HasColumnName("ordprod");

        builder.Property(d => d.OrgaoPubClie)
            .HasColumnName("ORGAOPUBCLIE");

        builder.Property(d => d.OutrasDespesasInclusas)
            .HasColumnName("OutrasDespesasInclusas");

        builder.Property(d => d.Pendente)
            .HasColumnName("pendente");

        builder.Property(d => d.PerDescto)
            .HasColumnName("PerDescto");

        builder.Property(d => d.PercentualFrete)
            .HasColumnName("perfrete");

        builder.Property(d => d.PercentualSeguro)
            .HasColumnName("perseguro");

        builder.Property(d => d.PercipiSeguro)
            .HasColumnName("PERCIPISEGURO");

        builder.Property(d => d.PlanoSemJuros)
            .HasColumnName("PLANOSEMJUROS");

        builder.Property(d => d.PrazoMedio)
            .HasColumnName("prazomedio");

        builder.Property(d => d.RazaoCliente)
            .HasColumnName("RazaoCli")
            .HasColumnType("varchar");

        builder.Property(d => d.RcarenciaParcela)
            .HasColumnName("rcarenciaparcela");

        builder.Property(d => d.RdocEntrada)
            .HasColumnName("rdocentrada");

        builder.Property(d => d.RdocPlano)
            .HasColumnName("rdocplano");

        builder.Property(d => d.Receber)
            .HasColumnName("receber");

        builder.Property(d => d.RefQualidade)
            .HasColumnName("Refqualidade");

        builder.Property(d => d.Referencia)
            .HasColumnName("referencia");

        builder.Property(d => d.ReservaConjunto)
            .HasColumnName("reservaconjunto");

        // The two responsible-party fields are easy to swap: the requested branch goes to respfor,
        // and the requesting branch goes to respcli.
        builder.Property(d => d.ResponsavelFilialSolicitada)
            .HasColumnName("respfor");

        builder.Property(d => d.ResponsavelFilialSolicitante)
            .HasColumnName("respcli");

        builder.Property(d => d.Rformadepagar)
            .HasColumnName("rformadepagar");

        builder.Property(d => d.SitSaga)
            .HasColumnName("sitsaga");

        builder.Property(d => d.Sitmon)
            .HasColumnName("sitmon");

        builder.Property(d => d.Situacao)
            .HasColumnName("situacao");

        builder.Property(d => d.SituacaoConferencia)
            .HasColumnName("SitConf");

        builder.Property(d => d.SituacaoCrediario)
            .HasColumnName("SitCred")
            .HasColumnType("varchar");

        builder.Property(d => d.SituacaoManutencao)
            .HasColumnName("SitManut")
            .HasColumnType("varchar");

        builder.Property(d => d.SituacaoVenda)
            .HasColumnName("SitVen")
            .HasColumnType("varchar");

        builder.Property(d => d.TPO)
            .HasColumnName("tpo");

        builder.Property(d => d.TPOEnt)
            .HasColumnName("tpoent");

        builder.Property(d => d.TaxaNf)
            .HasColumnName("taxanf");

        builder.Property(d => d.TelefoneCliente)
            .HasColumnName("telecli");

        builder.Property(d => d.TemConjunto)
            .HasColumnName("temconjunto");

        builder.Property(d => d.TemSeguro)
            .HasColumnName("TemSeguro");

        builder.Property(d => d.TipoFrete)
            .HasColumnName("tipofrete");

        builder.Property(d => d.TipoNota)
            .HasColumnName("tipnota");

        builder.Property(d => d.TipoVenda)
            .HasColumnName("tipovenda");

        // The order total is stored in Valped, a column name that does not follow the property
        // name.
        builder.Property(d => d.TotalPedido)
            .HasColumnName("Valped");

        builder.Property(d => d.TpoOutraEnt)
            .HasColumnName("tpooutraent");

        builder.Property(d => d.Tributado)
            .HasColumnName("Tributado");

        builder.Property(d => d.TxRevenda)
            .HasColumnName("txrevenda");

        builder.Property(d => d.UFCliente)
            .HasColumnName("estcli")
            .HasColumnType("varchar");

        builder.Property(d => d.Urgente)
            .HasColumnName("Urgente");

        builder.Property(d => d.UsuarioCrediario)
            .HasColumnName("usucred");

        builder.Property(d => d.ValPedTX)
            .HasColumnName("VALPEDTX");

        builder.Property(d => d.ValorCredito)
            .HasColumnName("credito");

        builder.Property(d => d.ValorEntrada)
            .HasColumnName("valentrad");

        builder.Property(d => d.ValorFat)
            .HasColumnName("valorfat");

        builder.Property(d => d.ValorFrete)
            .HasColumnName("valfrete");

        builder.Property(d => d.ValorRec)
            .HasColumnName("valorrec");

        builder.Property(d => d.ValorSeguro)
            .HasColumnName("valseguro");

        builder.Property(d => d.ViaMont)
            .HasColumnName("viamont");

        builder.Property(d => d.ViaOrcamento)
            .HasColumnName("VIAORCAMENTO");

        builder.Property(d => d.ViaOrdemSeparacao)
            .HasColumnName("ViaOrdemSeparacao");

        // This one-to-one relationship has no navigation back from the complement. HasForeignKey
        // on ComplementoPedidoVenda.NumeroPedido makes the complement the dependent side and
        // Pedido the principal, so a complement row refers to an order by its number.
        builder.HasOne(d => d.ComplementoPedidoVenda)
                           .WithOne()
                           .HasForeignKey<ComplementoPedidoVenda>(c => c.NumeroPedido);

        // Many orders can share one deposit, and the deposit has no collection of orders.
        // IsRequired(false) makes the link optional, so a null CodigoDepositoOrigem is accepted.
        // Including DepositoOrigem then uses an outer join, and the navigation stays null for such
        // orders.
        builder.HasOne(d => d.DepositoOrigem)
               .WithMany()
               .HasForeignKey(d => d.CodigoDepositoOrigem)
               .IsRequired(false);

        // Required-ness is not set here, so EF infers it from whether CodigoVendedor is nullable.
        // As with the deposit, the seller side has no collection of orders.
        builder.HasOne(p => p.Vendedor)
                .WithMany()
                .HasForeignKey(p => p.CodigoVendedor);

        // Each item carries NumeroPedido as its foreign key and Pedido as its back navigation.
        // When an order and its items are tracked together, EF fixes up both sides, filling
        // ItensPedido and each item's Pedido.
        builder.HasMany(p => p.ItensPedido)
                .WithOne(i => i.Pedido)
                .HasForeignKey(i => i.NumeroPedido);
        // Forecasts follow the same pattern as items: each is a collection entry on the order,
        // with NumeroPedido as its foreign key and Pedido as its back navigation.
        builder.HasMany(p => p.PrevisaoPedido)
            .WithOne(p => p.Pedido)
            .HasForeignKey(p => p.NumeroPedido);
    }
}
