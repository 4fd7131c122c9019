/*
 * Maps the application's entity types for Entity Framework Core, adds a pre-save hook, and can
 * clone a context's connection settings into a new context. OnModelCreating hands each entity
 * type's builder to a configuration object and marks a result DTO as keyless. ConfigureConventions
 * registers a custom convention, and OnConfiguring turns on query-category logging to the "SQL"
 * log when a configuration flag equals "S". A context carries a connection string and a
 * logged-in-user accessor, set through the fluent Setar methods, and ObterNovo copies both into a
 * freshly built context. Before each save, every added or modified IEntidadeTratavel entity runs
 * its TratarCamposAntesDeSalvar hook with the current user and this context.
 */
using Enterprise.Models;
using Enterprise.Models.Configuration;
using Enterprise.ModelsConfiguration;
using Enterprise.Utils;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Diagnostics;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Storage;
using Microsoft.Extensions.Logging;
using System;
using System.Linq;

namespace Enterprise.DB
{
    /// <summary>
    /// Each instance keeps its own change tracker and the two per-instance settings below. EF Core
    /// contexts are not thread-safe, so concurrent work needs separate instances, such as those
    /// ObterNovo returns. EF Core's default model caching shares the model built by OnModelCreating
    /// and ConfigureConventions across instances, while OnConfiguring and the save hook run per
    /// instance.
    /// </summary>
    public class EnterpriseDBContext : DbContext
    {
        /// <summary>
        /// Connection string kept for ObterNovo, and nothing else in this class reads it. Setting
        /// it does not change the connection of the current instance, whose provider was already
        /// fixed by its options. A null, empty or whitespace value makes ObterNovo fall back to the
        /// live connection's string.
        /// </summary>
        public string StringConexao { get; set; }

        /// <summary>
        /// Fluent setter that stores the string and returns this same instance, so it can be
        /// chained right after the constructor, as ObterNovo does. It performs no validation, so an
        /// unusable string only shows up when a context built from it opens a connection.
        /// </summary>
        public EnterpriseDBContext SetarStringConexao(string stringConexao)
        {
            this.StringConexao = stringConexao;
            return this;
        }

        /// <summary>
        /// Private source of the current user, read once per save in
        /// ExecutarTratamentosAntesDeSalvar. It stays null until SetarUsuarioLogadoAccessor is
        /// called. A null accessor makes the save hook receive a null user rather than fail.
        /// </summary>
        IUsuarioLogadoAccessor UsuarioLogadoAccessor { get; set; }

        /// <summary>
        /// Fluent setter for the user accessor. ObterNovo passes this same accessor reference on,
        /// so contexts cloned from this one read their user from the same object. Passing null is
        /// accepted and simply clears the accessor.
        /// </summary>
        public EnterpriseDBContext SetarUsuarioLogadoAccessor(IUsuarioLogadoAccessor usuarioLogadoAccessor)
        {
            UsuarioLogadoAccessor = usuarioLogadoAccessor;
            return this;
        }

        /// <summary>
        /// Builds an independent context on the same database: it picks a connection string,
        /// creates fresh options through the UsarBancoConfigurado extension, and constructs a new
        /// instance carrying this instance's connection string and user accessor. The new context
        /// shares no change tracker, transaction or tracked entities with this one, and nothing
        /// here disposes it, so the caller owns its lifetime. OnConfiguring runs for the new
        /// instance too, so its SQL logging decision is made again.
        /// </summary>
        public EnterpriseDBContext ObterNovo(bool enableRetryOnFailure = false)
        {
            // An explicitly stored string wins; otherwise the string is read from this context's
            // current DbConnection. Example: a context created from options and never given
            // SetarStringConexao has StringConexao null. The fallback then reads
            // Database.GetDbConnection(), which needs this instance to have a relational provider
            // configured. The chosen string is stored on the new context, so cloning that one
            // again skips the fallback.
            string stringConexao = !string.IsNullOrWhiteSpace(StringConexao) ? StringConexao : this.Database.GetDbConnection().ConnectionString;

            // A new builder is used instead of this context's options, so the clone gets only what
            // UsarBancoConfigurado sets plus what OnConfiguring adds later. Settings given only to
            // the original instance's options, such as interceptors, are not carried over.
            DbContextOptionsBuilder<EnterpriseDBContext> optionsBuilder = new DbContextOptionsBuilder<EnterpriseDBContext>();

            // With the flag set, the provider callback turns on EF Core's retrying execution
            // strategy, which re-runs operations that fail with errors it classes as transient.
            // Under such a strategy EF Core rejects transactions the caller starts unless they run
            // inside the strategy from Database.CreateExecutionStrategy. Code that opens its own
            // transaction on a retrying clone must follow that pattern.
            if (enableRetryOnFailure)
            {
                optionsBuilder.UsarBancoConfigurado(stringConexao,
                    sqlServerOptions => { sqlServerOptions.EnableRetryOnFailure(); });
            }
            else
            {
                // Default path passes no provider callback, leaving retry behaviour to whatever
                // UsarBancoConfigurado sets on its own.
                optionsBuilder.UsarBancoConfigurado(stringConexao);
            }

            // Options is read only after the provider is chosen. It yields
            // DbContextOptions<EnterpriseDBContext>, which the constructor accepts through its
            // DbContextOptions parameter.
            var options = optionsBuilder.Options;

            // The chain stores the chosen connection string and the same accessor on the new
            // instance before returning it. The clone can therefore be cloned again, and its saves
            // see the same user source as this context's saves.
            return new EnterpriseDBContext(options).SetarStringConexao(stringConexao).SetarUsuarioLogadoAccessor(UsuarioLogadoAccessor);
        }

        /// <summary>
        /// Constructor used by ObterNovo and by any caller holding prepared options. The options
        /// must already name a database provider, because OnConfiguring only adds logging.
        /// </summary>
        public EnterpriseDBContext(DbContextOptions options)
            : base(options) { }

        /// <summary>
        /// Creates a context with no options. OnConfiguring adds logging but no provider, so EF
        /// Core throws when such an instance first touches the database unless a provider has been
        /// configured. ObterNovo on such an instance also needs StringConexao set, because its
        /// fallback reads the live connection.
        /// </summary>
        public EnterpriseDBContext() { }

        /// <summary>
        /// EF Core calls this while building the model, normally once per context type because the
        /// built model is cached, so per-instance state such as StringConexao cannot influence it.
        /// Each line asks modelBuilder.Entity&lt;T&gt;() for T's builder, which adds T to the model
        /// if it is not there yet, and hands that builder to a fresh configuration object. Settings
        /// accumulate on the same entity type across calls, so where two configurations set the
        /// same aspect of a type, the model keeps the later call's setting.
        /// </summary>
        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            // A type configured here belongs to the model even if no DbSet property below exposes
            // it, and such a type is still reachable through Set<T>(). Changing the order of these
            // lines only matters where two configurations touch the same type or relationship.
            new ItemConfiguration().Configure(modelBuilder.Entity<Item>());
            new EnderecoConfiguration().Configure(modelBuilder.Entity<Endereco>());
            new ProvinciaConfiguration().Configure(modelBuilder.Entity<Provincia>());
            new CidadeConfiguration().Configure(modelBuilder.Entity<Cidade>());
            new CategoriaConfiguration().Configure(modelBuilder.Entity<Categoria>());
            new ClassificacaoConfiguration().Configure(modelBuilder.Entity<Classificacao>());
            new CaixaBancariaConfiguration().Configure(modelBuilder.Entity<CaixaBancaria>());
            new UsuarioConfiguration().Configure(modelBuilder.Entity<Usuario>());
            new PessoaConfiguration().Configure(modelBuilder.Entity<Pessoa>());
            new PessoaBancariaConfiguration().Configure(modelBuilder.Entity<PessoaBancaria>());
            new AditivoConfiguration().Configure(modelBuilder.Entity<Aditivo>());
            new DadoAdicionalConfiguration().Configure(modelBuilder.Entity<DadoAdicional>());
            new ApuracaoContabilFechamentoCaixaConfiguration().Configure(modelBuilder.Entity<ApuracaoContabilFechamentoCaixa>());
            new ApuracaoContabilFechamentoCaixaDetalheConfiguration().Configure(modelBuilder.Entity<ApuracaoContabilFechamentoCaixaDetalhe>());
            new DetalheDeNotaConfiguration().Configure(modelBuilder.Entity<DetalheDeNota>());
            new InsumoDocumentoDeOrigemConfiguration().Configure(modelBuilder.Entity<InsumoDocumentoDeOrigem>());
            new TextoPadraoConfiguration().Configure(modelBuilder.Entity<TextoPadrao>());
            new HistoricoConfiguration().Configure(modelBuilder.Entity<Historico>());
            new DestinoImovelConfiguration().Configure(modelBuilder.Entity<DestinoImovel>());
            new ComunicacaoConfiguration().Configure(modelBuilder.Entity<Comunicacao>());
            new PessoaFisicaConfiguration().Configure(modelBuilder.Entity<PessoaFisica>());
            new PessoaJuridicaConfiguration().Configure(modelBuilder.Entity<PessoaJuridica>());
            new FaseObraConfiguration().Configure(modelBuilder.Entity<FaseObra>());
            new TipoImovelConfiguration().Configure(modelBuilder.Entity<TipoImovel>());
            new MotivoConfiguration().Configure(modelBuilder.Entity<Motivo>());
            new StatusObraConfiguration().Configure(modelBuilder.Entity<StatusObra>());
            new ObraConfiguration().Configure(modelBuilder.Entity<Obra>());
            new RelacionaObraDestinoImovelConfiguration().Configure(modelBuilder.Entity<RelacionaObraDestinoImovel>());
            new RelacionaObraIndicadorConfiguration().Configure(modelBuilder.Entity<RelacionaObraIndicador>());
            new RelacionaObraLojaCompraConfiguration().Configure(modelBuilder.Entity<RelacionaObraLojaCompra>());
            new RelacionaObraPerdaVendaConfiguration().Configure(modelBuilder.Entity<RelacionaObraPerdaVenda>());
            new RelacionaObraTecnicoConfiguration().Configure(modelBuilder.Entity<RelacionaObraTecnico>());
            new RelacionaObraPerdaVendaConfiguration().Configure(modelBuilder.Entity<RelacionaObraPerdaVenda>());
            new RelacionaObraStatusConfiguration().Configure(modelBuilder.Entity<RelacionaObraStatus>());
            new ComissaoProfissionalConfiguration().Configure(modelBuilder.Entity<ComissaoProfissional>());
            new LogOperacaoConfiguration().Configure(modelBuilder.Entity<LogOperacao>());
            new VendedorConfiguration().Configure(modelBuilder.Entity<Vendedor>());
            new DescendenciaConfiguration().Configure(modelBuilder.Entity<Descendencia>());
            new CompradorConfiguration().Configure(modelBuilder.Entity<Comprador>());
            new RepresentanteConfiguration().Configure(modelBuilder.Entity<Representante>());
            // TpoConfiguration configures the entity type TPO, whose set below is TPOs. The
            // configuration class name and the entity name differ in letter case, so a search for
            // one name does not find the other.
            new TpoConfiguration().Configure(modelBuilder.Entity<TPO>());
            new TpoIntegracaoConfiguration().Configure(modelBuilder.Entity<TpoIntegracao>());
            new TpoInterferenciaConfiguration().Configure(modelBuilder.Entity<TpoInterferencia>());
            new DescendenciaTpoConfiguration().Configure(modelBuilder.Entity<DescendenciaTpo>());
            new ProdutoConfiguration().Configure(modelBuilder.Entity<Produto>());
            new ProdutoComplementoConfiguration().Configure(modelBuilder.Entity<ProdutoComplemento>());
            new ProdutoGesCadConfiguration().Configure(modelBuilder.Entity<ProdutoGesCad>());
            new PedidoConfiguration().Configure(modelBuilder.Entity<Pedido>());
            new PedidoFornecedorConfiguration().Configure(modelBuilder.Entity<PedidoFornecedor>());
            new ItemPedidoFornecedorConfiguration().Configure(modelBuilder.Entity<ItemPedidoFornecedor>());
            new ItemPedidoFornecedorComplementoConfiguration().Configure(modelBuilder.Entity<ItemPedidoFornecedorComplemento>());
            new ItemRelacionadoConfiguration().Configure(modelBuilder.Entity<ItemRelacionado>());
            new ComposicaoConfiguration().Configure(modelBuilder.Entity<Composicao>());
            new ItemFilialEstoqueConfiguration().Configure(modelBuilder.Entity<ItemFilialEstoque>());
            new PrevisaoFornecedorConfiguration().Configure(modelBuilder.Entity<PrevisaoFornecedor>());
            new PrevisaoFluxoConfiguration().Configure(modelBuilder.Entity<PrevisaoFluxo>());
            new ChaveUnicaConfiguration().Configure(modelBuilder.Entity<ChaveUnica>());
            new FilaImpressaoDanfeConfiguration().Configure(modelBuilder.Entity<FilaImpressaoDanfe>());
            new DadosCobrancaNFEConfiguration().Configure(modelBuilder.Entity<DadosCobrancaNFE>());
            new DadosPagamentoNFeConfiguration().Configure(modelBuilder.Entity<DadosPagamentoNFe>());
            new TipoPagamentoConfiguration().Configure(modelBuilder.Entity<TipoPagamento>());
            new HistoricoNfeConfiguration().Configure(modelBuilder.Entity<HistoricoNfe>());
            new UnidadeConfiguration().Configure(modelBuilder.Entity<Unidade>());
            new FormaDePagarConfiguration().Configure(modelBuilder.Entity<FormaDePagar>());
            new FilialConfiguration().Configure(modelBuilder.Entity<Filial>());
            new PesquisaConfiguration().Configure(modelBuilder.Entity<Pesquisa>());
            new TipoPesquisaConfiguration().Configure(modelBuilder.Entity<TipoPesquisa>());
            new MoedaConfiguration().Configure(modelBuilder.Entity<Moeda>());
            new HistoricoPedidoCompraConfiguration().Configure(modelBuilder.Entity<HistoricoPedidoCompra>());
            new ParcelaConfiguration().Configure(modelBuilder.Entity<Parcela>());
            new UtilizacaoConfiguration().Configure(modelBuilder.Entity<Utilizacao>());
            new CepConfiguration().Configure(modelBuilder.Entity<Cep>());
            new RoteiroConfiguration().Configure(modelBuilder.Entity<Roteiro>());
            new LocalRoteiroConfiguration().Configure(modelBuilder.Entity<LocalRoteiro>());
            new AplicativoConfiguration().Configure(modelBuilder.Entity<Aplicativo>());
            new SessaoAplicativoConfiguration().Configure(modelBuilder.Entity<SessaoAplicativo>());
            new SessaoDeUsoConfiguration().Configure(modelBuilder.Entity<SessaoDeUso>());
            new CrmPosNegocioConfiguration().Configure(modelBuilder.Entity<CrmPosNegocio>());
            new CrmAtividadeConfiguration().Configure(modelBuilder.Entity<CrmAtividade>());
            new AgrupamentoConfiguration().Configure(modelBuilder.Entity<Agrupamento>());
            new ComplementoPedidoVendaConfiguration().Configure(modelBuilder.Entity<ComplementoPedidoVenda>());
            new ExcluidoConfiguration().Configure(modelBuilder.Entity<Excluido>());
            new MensagemConfiguration().Configure(modelBuilder.Entity<Mensagem>());
            new ClassificacaoFiscalConfiguration().Configure(modelBuilder.Entity<ClassificacaoFiscal>());
            new OrigemProdutoConfiguration().Configure(modelBuilder.Entity<OrigemProduto>());
            new CodigoCESTConfiguration().Configure(modelBuilder.Entity<CodigoCEST>());
            new StatusProdutoConfiguration().Configure(modelBuilder.Entity<StatusProduto>());
            new ClassificacaoProdutoConfiguration().Configure(modelBuilder.Entity<ClassificacaoProduto>());
            new ReferenciaDeProdutoConfiguration().Configure(modelBuilder.Entity<ReferenciaDeProduto>());
            new ComponenteDasTintasConfiguration().Configure(modelBuilder.Entity<ComponenteDasTintas>());
            new EmbalagemTintaConfiguration().Configure(modelBuilder.Entity<EmbalagemTinta>());
            new ContagemFisicaConfiguration().Configure(modelBuilder.Entity<ContagemFisica>());
            new NotaFiscalSaidaConfiguration().Configure(modelBuilder.Entity<NotaFiscalSaida>());
            new ItemNotaFiscalSaidaConfiguration().Configure(modelBuilder.Entity<ItemNotaFiscalSaida>());
            new ProdutoForaEstoqueConfiguration().Configure(modelBuilder.Entity<ProdutoForaEstoque>());
            new NotaFiscalEntradaConfiguration().Configure(modelBuilder.Entity<NotaFiscalEntrada>());
            new ItemNotaFiscalEntradaConfiguration().Configure(modelBuilder.Entity<ItemNotaFiscalEntrada>());
            new ItemPedidoConfiguration().Configure(modelBuilder.Entity<ItemPedido>());
            new ItemPedidoComplementoConfiguration().Configure(modelBuilder.Entity<ItemPedidoComplemento>());
            new ControleExclusividadeConfiguration().Configure(modelBuilder.Entity<ControleExclusividade>());
            new ProdutoSimilarConfiguration().Configure(modelBuilder.Entity<ProdutoSimilar>());
            new ProdutoFornecedorConfiguration().Configure(modelBuilder.Entity<ProdutoFornecedor>());
            new ContaAssociadaProdutoConfiguration().Configure(modelBuilder.Entity<ContaAssociadaProduto>());
            // The configuration named RelacionaAreaDeVendaProduto maps
            // RelacionaAreaDeVendasProduto, and the next line's AreaDeVendaConfiguration maps
            // AreaDeVendas. Search by the entity type, not the configuration name, when tracing
            // these mappings.
            new RelacionaAreaDeVendaProdutoConfiguration().Configure(modelBuilder.Entity<RelacionaAreaDeVendasProduto>());
            new AreaDeVendaConfiguration().Configure(modelBuilder.Entity<AreaDeVendas>());
            new ProdutoAplicacaoVeiculoConfiguration().Configure(modelBuilder.Entity<ProdutoAplicacaoVeiculo>());
            new ImagemProdutoConfiguration().Configure(modelBuilder.Entity<ImagemProduto>());
            new ImagemProdutoECommerceConfiguration().Configure(modelBuilder.Entity<ImagemProdutoEcommerce>());
            new ImagemSkuProdutoECommerceConfiguration().Configure(modelBuilder.Entity<ImagemSkuProdutoEcommerce>());
            new PreCadastroProdutoConfiguration().Configure(modelBuilder.Entity<PreCadastroProduto>());
            new InsumoConfiguration().Configure(modelBuilder.Entity<Insumo>());
            new ExcluidoConfiguration().Configure(modelBuilder.Entity<Excluido>());
            new DetalheSolicitacaoConfiguration().Configure(modelBuilder.Entity<DetalheSolicitacao>());
            new ItemOrcadoConfiguration().Configure(modelBuilder.Entity<ItemOrcado>());
            new ProdutoECommerceConfiguration().Configure(modelBuilder.Entity<ProdutoECommerce>());
            new SkuProdutoECommerceConfiguration().Configure(modelBuilder.Entity<SkuProdutoECommerce>());
            new MarcaECommerceConfiguration().Configure(modelBuilder.Entity<MarcaECommerce>());
            new CategoriaECommerceConfiguration().Configure(modelBuilder.Entity<CategoriaECommerce>());
            new ProdutoCategoriaECommerceConfiguration().Configure(modelBuilder.Entity<ProdutoCategoriaECommerce>());
            new CaracteristicaECommerceConfiguration().Configure(modelBuilder.Entity<CaracteristicaECommerce>());
            new ValorCaracteristicaECommerceConfiguration().Configure(modelBuilder.Entity<ValorCaracteristicaECommerce>());
            new CaracteristicaECommerceCatalogoConfiguration().Configure(modelBuilder.Entity<CaracteristicaECommerceCatalogo>());
            new SubCategoriaECommerceConfiguration().Configure(modelBuilder.Entity<SubCategoriaECommerce>());
            new DepartamentoECommerceConfiguration().Configure(modelBuilder.Entity<DepartamentoECommerce>());
            new PlataformaECommerceConfiguration().Configure(modelBuilder.Entity<PlataformaECommerce>());
            new ModalidadeFreteVTEXConfiguration().Configure(modelBuilder.Entity<ModalidadeFreteVTEX>());
            new ParametroECommerceConfiguration().Configure(modelBuilder.Entity<ParametroECommerce>());
            new ParametrizacaoEcommerceConfiguration().Configure(modelBuilder.Entity<ParametrizacaoECommerce>());
            new PrefixoGTINConfiguration().Configure(modelBuilder.Entity<PrefixoGTIN>());
            new VolumeProdutoConfiguration().Configure(modelBuilder.Entity<VolumeProduto>());
            new SementeConfiguration().Configure(modelBuilder.Entity<Semente>());
            new MuLogIntegracaoSiteConfiguration().Configure(modelBuilder.Entity<MuLogIntegracaoSite>());
            new EstoqueArmazemECommerceConfiguration().Configure(modelBuilder.Entity<EstoqueArmazemECommerce>());
            new ArmazemECommerceConfiguration().Configure(modelBuilder.Entity<ArmazemECommerce>());
            new EmpresaConfiguration().Configure(modelBuilder.Entity<Empresa>());
            new DadosNotaNfeConfiguration().Configure(modelBuilder.Entity<DadosNotaNfe>());
            new TransportadoraConfiguration().Configure(modelBuilder.Entity<Transportadora>());
            new ClienteNotaConfiguration().Configure(modelBuilder.Entity<ClienteNota>());
            new ComplementoNotaFiscalFaturamentoConfiguration().Configure(modelBuilder.Entity<ComplementoNotaFiscalFaturamento>());
            new MUEFDPContabilistaConfiguration().Configure(modelBuilder.Entity<MUEFDPContabilista>());
            new DadosTransporteNfeConfiguration().Configure(modelBuilder.Entity<DadosTransporteNfe>());
            new ManifestoCargaConfiguration().Configure(modelBuilder.Entity<ManifestoCarga>());
            new ManifestoCargaCondutorConfiguration().Configure(modelBuilder.Entity<ManifestoCargaCondutor>());
            new ManifestoCargaReboqueConfiguration().Configure(modelBuilder.Entity<ManifestoCargaReboque>());
            new MUSPEDCTBSignatarioConfiguration().Configure(modelBuilder.Entity<MUSPEDCTBSignatario>());
            new ReinfR1000Configuration().Configure(modelBuilder.Entity<ReinfR1000>());
            new ReinfR2099Configuration().Configure(modelBuilder.Entity<ReinfR2099>());
            new TransportadoraCondutorConfiguration().Configure(modelBuilder.Entity<TransportadoraCondutor>());
            new TransportadoraMotoristaConfiguration().Configure(modelBuilder.Entity<TransportadoraMotorista>());
            new MUSPEDCTBDadosAdicionaisConfiguration().Configure(modelBuilder.Entity<MUSPEDCTBDadosAdicionais>());
            new MUSPEDCTBParticpanteConfiguration().Configure(modelBuilder.Entity<MUSPEDCTBParticpante>());
            new VendaRegistradaCaixaConfiguration().Configure(modelBuilder.Entity<VendaRegistradaCaixa>());
            new LancamentoRecebimentoDocumentoAVistaConfiguration().Configure(modelBuilder.Entity<LancamentoRecebimentoDocumentoAVista>());
            new DadosLocalNFeConfiguration().Configure(modelBuilder.Entity<DadosLocalNFe>());
            new EntregaClienteConfiguration().Configure(modelBuilder.Entity<EntregaCliente>());
            new TipoFreteProdutoConfiguration().Configure(modelBuilder.Entity<TipoFreteProduto>());
            new TipoFreteConfiguration().Configure(modelBuilder.Entity<TipoFrete>());
            new CupomDescontoConfiguration().Configure(modelBuilder.Entity<CupomDesconto>());
            new CupomDescontoFilialConfiguration().Configure(modelBuilder.Entity<CupomDescontoFilial>());
            new CupomDescontoProdutoConfiguration().Configure(modelBuilder.Entity<CupomDescontoProduto>());
            new CupomDescontoControleConfiguration().Configure(modelBuilder.Entity<CupomDescontoControle>());
            new ProcessamentoNeoCreditConfiguration().Configure(modelBuilder.Entity<ProcessamentoNeoCredit>());
            new HistoricoProcessamentoNeoCreditConfiguration().Configure(modelBuilder.Entity<HistoricoProcessamentoNeoCredit>());
            new HistoricoPedidoConfiguration().Configure(modelBuilder.Entity<HistoricoPedido>());
            new FichaDeCreditoConfiguration().Configure(modelBuilder.Entity<FichaDeCredito>());
            new ModuloConfiguration().Configure(modelBuilder.Entity<Modulo>());
            new FuncionalidadeConfiguration().Configure(modelBuilder.Entity<Funcionalidade>());
            new AcaoConfiguration().Configure(modelBuilder.Entity<Acao>());
            new UsuarioFuncionalidadeAcaoConfiguration().Configure(modelBuilder.Entity<UsuarioFuncionalidadeAcao>());
            new ItemDepositoEstoqueConfiguration().Configure(modelBuilder.Entity<ItemDepositoEstoque>());
            new LoteProdutoConfiguration().Configure(modelBuilder.Entity<LoteProduto>());
            new MovimentacaoLoteProdutoConfiguration().Configure(modelBuilder.Entity<MovimentacaoLoteProduto>());
            new HistoricoLoteProdutoConfiguration().Configure(modelBuilder.Entity<HistoricoLoteProduto>());
            new ComplementoNotaFiscalEntradaConfiguration().Configure(modelBuilder.Entity<ComplementoNotaFiscalEntrada>());
            new ComplementoNotaFiscalSaidaConfiguration().Configure(modelBuilder.Entity<ComplementoNotaFiscalSaida>());
            new ControleIntegracaoConfiguration().Configure(modelBuilder.Entity<ControleIntegracao>());
            new ItemFaturadoConfiguration().Configure(modelBuilder.Entity<ItemFaturado>());
            new ReservaLoteProdutoConfiguration().Configure(modelBuilder.Entity<ReservaLoteProduto>());
            new DepositoConfiguration().Configure(modelBuilder.Entity<Deposito>());
            new CaracteristicaVolumePedidoConfiguration().Configure(modelBuilder.Entity<CaracteristicaVolumePedido>());
            new RelacionaObraFaseConfiguration().Configure(modelBuilder.Entity<RelacionaObraFase>());
            new AtributoConfiguration().Configure(modelBuilder.Entity<Atributo>());
            new NotaEletronicaXmlConfiguration().Configure(modelBuilder.Entity<NotaEletronicaXml>());
            new LogCatalogoPadraoConfiguration().Configure(modelBuilder.Entity<LogCatalogoPadrao>());
            new ControleCashbackConfiguration().Configure(modelBuilder.Entity<ControleCashback>());
            new ControleCashbackDetalheConfiguration().Configure(modelBuilder.Entity<ControleCashbackDetalhe>());
            new ControleBoletoEmailConfiguration().Configure(modelBuilder.Entity<ControleBoletoEmail>());
            new HistoricoBoletoEmailConfiguration().Configure(modelBuilder.Entity<HistoricoBoletoEmail>());
            new LogOperacaoEntradaSaidaConfiguration().Configure(modelBuilder.Entity<LogOperacaoEntradaSaida>());
            new CargaConfiguration().Configure(modelBuilder.Entity<Carga>());
            // ConfereSemLoteConfiguration is the configuration applied to ConfereSaidaSemLote,
            // which the set ConferenciasItensSemLote exposes. Its counterpart for
            // ConfereSaidaComLote follows on the next line.
            new ConfereSemLoteConfiguration().Configure(modelBuilder.Entity<ConfereSaidaSemLote>());
            new ConfereSaidaComLoteConfiguration().Configure(modelBuilder.Entity<ConfereSaidaComLote>());
            new InventarioColetorConfiguration().Configure(modelBuilder.Entity<InventarioColetor>());
            new HistoricoBoletoEmailConfiguration().Configure(modelBuilder.Entity<HistoricoBoletoEmail>());
            new CanalVendaConfiguration().Configure(modelBuilder.Entity<CanalVenda>());
            new OrdemProducaoItemPedidoConfiguration().Configure(modelBuilder.Entity<OrdemProducaoItemPedido>());
            new OrdemProducaoConfiguration().Configure(modelBuilder.Entity<OrdemProducao>());
            new HistoricoOrdemProducaoConfiguration().Configure(modelBuilder.Entity<HistoricoOrdemProducao>());
            new SenhaLiberacaoConfiguration().Configure(modelBuilder.Entity<SenhaLiberacao>());
            new FechamentoCaixaConfiguration().Configure(modelBuilder.Entity<FechamentoCaixa>());
            new LogOperadorCaixaConfiguration().Configure(modelBuilder.Entity<LogOperadorCaixa>());
            new PrevisaoPedidoConfiguration().Configure(modelBuilder.Entity<PrevisaoPedido>());
            new AnexoConfiguration().Configure(modelBuilder.Entity<Anexo>());
            new ItemExternoConfiguration().Configure(modelBuilder.Entity<ItemExterno>());
            new CarenciaParcelaConfiguration().Configure(modelBuilder.Entity<CarenciaParcela>());
            new ParcelaPlanoConfiguration().Configure(modelBuilder.Entity<ParcelaPlano>());
            new PlanoPagamentoConfiguration().Configure(modelBuilder.Entity<PlanoPagamento>());
            new TipoDocumentoConfiguration().Configure(modelBuilder.Entity<TipoDocumento>());
            new TipoDocumentoAuxiliarConfiguration().Configure(modelBuilder.Entity<TipoDocumentoAuxiliar>());
            new PagamentoConfiguration().Configure(modelBuilder.Entity<Pagamento>());
            new EncargoConfiguration().Configure(modelBuilder.Entity<Encargo>());
            new AcaoFinanceiraConfiguration().Configure(modelBuilder.Entity<AcaoFinanceira>());
            new ContaAReceberConfiguration().Configure(modelBuilder.Entity<ContaAReceber>());
            new DocumentoDeOrigemConfiguration().Configure(modelBuilder.Entity<DocumentoDeOrigem>());
            new AtoFinanceiroConfiguration().Configure(modelBuilder.Entity<AtoFinanceiro>());
            new TransacaoCartaoConfiguration().Configure(modelBuilder.Entity<TransacaoCartao>());
            new FatoFinanceiroConfiguration().Configure(modelBuilder.Entity<FatoFinanceiro>());
            new FatoContabilConfiguration().Configure(modelBuilder.Entity<FatoContabil>());
            new AditivoFaixaConfiguration().Configure(modelBuilder.Entity<AditivoFaixa>());
            new ItemConhecimentoTransporteConfiguration().Configure(modelBuilder.Entity<ItemConhecimentoTransporte>());
            new RelacionaPedidoCompraOrcamentoConfiguration().Configure(modelBuilder.Entity<RelacionaPedidoCompraOrcamento>());
            new TipoDocumentoUsuarioConfiguration().Configure(modelBuilder.Entity<TipoDocumentoUsuario>());
            new CalendarioConfiguration().Configure(modelBuilder.Entity<Calendario>());
            new DiaDiferenteConfiguration().Configure(modelBuilder.Entity<DiaDiferente>());
            new CadastroCFOPConfiguration().Configure(modelBuilder.Entity<CadastroCFOP>());
            new CodigoANPConfiguration().Configure(modelBuilder.Entity<CodigoANP>());
            new ExpedicaoConfiguration().Configure(modelBuilder.Entity<Expedicao>());
            new DadosItemNFeConfiguration().Configure(modelBuilder.Entity<DadosItemNFe>());
            new LotePromocaoConfiguration().Configure(modelBuilder.Entity<LotePromocao>());
            new ProdutoPromocaoConfiguration().Configure(modelBuilder.Entity<ProdutoPromocao>());
            new EncerramentoCustoMedioDiarioFilialConfiguration().Configure(modelBuilder.Entity<EncerramentoCustoMedioDiarioFilial>());
            new EncerramentoCustoMedioDiarioDepositoConfiguration().Configure(modelBuilder.Entity<EncerramentoCustoMedioDiarioDeposito>());
            new EncerramentoCustoMedioDiarioConfiguration().Configure(modelBuilder.Entity<EncerramentoCustoMedioDiario>());
            new LogRecalculoCustoMedioOnlineConfiguration().Configure(modelBuilder.Entity<LogRecalculoCustoMedioOnline>());
            new OcorrenciaSistemaConfiguration().Configure(modelBuilder.Entity<OcorrenciaSistema>());
            new EncerramentoMensalCustoMedioFilialConfiguration().Configure(modelBuilder.Entity<EncerramentoMensalCustoMedioFilial>());
            new LivroFiscalImpostoRendaConfiguration().Configure(modelBuilder.Entity<LivroFiscalImpostoRenda>());
            new ComplementoFiscalPisCofinsConfiguration().Configure(modelBuilder.Entity<ComplementoFiscalPisCofins>());
            new AcompanhamentoBoletoConfiguration().Configure(modelBuilder.Entity<AcompanhamentoBoleto>());
            new DivisaoVendaConfiguration().Configure(modelBuilder.Entity<DivisaoVenda>());
            new FonteReceitaConfiguration().Configure(modelBuilder.Entity<FonteReceita>());
            new FonteReceitaVinculoConfiguration().Configure(modelBuilder.Entity<FonteReceitaVinculo>());
            new StatusItemConfiguration().Configure(modelBuilder.Entity<StatusItem>());
            new LancamentoRecebimentoDocumentoAPrazoConfiguration().Configure(modelBuilder.Entity<LancamentoRecebimentoDocumentoAPrazo>());
            new PromocaoConfiguration().Configure(modelBuilder.Entity<Promocao>());
            new ItemAutorizadoConfiguration().Configure(modelBuilder.Entity<ItemAutorizado>());
            new PromocaoPlanoConfiguration().Configure(modelBuilder.Entity<PromocaoPlano>());
            new PromocaoClienteConfiguration().Configure(modelBuilder.Entity<PromocaoCliente>());
            new ClienteCadastradoConfiguration().Configure(modelBuilder.Entity<ClienteCadastrado>());
            new ProdutoPromocaoConfiguration().Configure(modelBuilder.Entity<ProdutoPromocao>());
            new ItemNotaFiscalSaidaComplementoConfiguration().Configure(modelBuilder.Entity<ItemNotaFiscalSaidaComplemento>());
            new ItemNotaFiscalEntradaComplementoConfiguration().Configure(modelBuilder.Entity<ItemNotaFiscalEntradaComplemento>());
            new AtendePedidoCompraConfiguration().Configure(modelBuilder.Entity<AtendePedidoCompra>());
            new ContaAPagarConfiguration().Configure(modelBuilder.Entity<ContaAPagar>());
            new AcompanhamentoConfiguration().Configure(modelBuilder.Entity<Acompanhamento>());
            new ParametroIntegracaoTerceiroConfiguration().Configure(modelBuilder.Entity<ParametroIntegracaoTerceiro>());
            new ConferePedidoItemConfiguration().Configure(modelBuilder.Entity<ConferePedidoItem>());
            new ConferePedidoItemLoteConfiguration().Configure(modelBuilder.Entity<ConferePedidoItemLote>());
            new ConferePedidoListaConfiguration().Configure(modelBuilder.Entity<ConferePedidoLista>());
            new ContaReceberChequeConfiguration().Configure(modelBuilder.Entity<ContaReceberCheque>());
            new PedidoECommerceConfiguration().Configure(modelBuilder.Entity<PedidoECommerce>());
            new ParametroGeralConfiguration().Configure(modelBuilder.Entity<ParametroGeral>());
            new GrupoUsuarioConfiguration().Configure(modelBuilder.Entity<GrupoUsuario>());
            new UsuarioGrupoConfiguration().Configure(modelBuilder.Entity<UsuarioGrupo>());
            new LogECFConfiguration().Configure(modelBuilder.Entity<LogECF>());
            new ChequeAVistaFrenteLojaConfiguration().Configure(modelBuilder.Entity<ChequeAVistaFrenteLoja>());
            new SenhaLiberacaoDescontoAcrescimoConfiguration().Configure(modelBuilder.Entity<SenhaLiberacaoDescontoAcrescimo>());
            new ControleLiberacaoConfiguration().Configure(modelBuilder.Entity<ControleLiberacao>());
            new AgendamentoIntercompanyConfiguration().Configure(modelBuilder.Entity<AgendamentoIntercompany>());
            new ConfiguracaoInterCompanyConfiguration().Configure(modelBuilder.Entity<ConfiguracaoInterCompany>());
            new ProdutoFormulaConfiguration().Configure(modelBuilder.Entity<ProdutoFormula>());
            new ItemPedidoEmpenhoConfiguration().Configure(modelBuilder.Entity<ItemPedidoEmpenho>());
            new BaseCalculoFaturamentoConfiguration().Configure(modelBuilder.Entity<BaseCalculoFaturamento>());
            new EstadoConfiguration().Configure(modelBuilder.Entity<Estado>());
            new ControleDeObjetosConfiguration().Configure(modelBuilder.Entity<ControleDeObjetos>());
            new CustoMedioPonderadoConfiguration().Configure(modelBuilder.Entity<CustoMedioPonderado>());
            new LocalFisicoConfiguration().Configure(modelBuilder.Entity<LocalFisico>());
            new ProdutoLocalFilialConfiguration().Configure(modelBuilder.Entity<ProdutoLocalFilial>());
            new TextoLivreConfiguration().Configure(modelBuilder.Entity<TextoLivre>());
            new FretePesoOuCubagemConfiguration().Configure(modelBuilder.Entity<FretePesoOuCubagem>());
            new CapacidadeDeCargaConfiguration().Configure(modelBuilder.Entity<CapacidadeDeCarga>());
            new CapacidadeDeCargaRotaConfiguration().Configure(modelBuilder.Entity<CapacidadeDeCargaRota>());
            new CapacidadeCargaTipoFreteConfiguration().Configure(modelBuilder.Entity<CapacidadeCargaTipoFrete>());
            new HistoricoRecadoConfiguration().Configure(modelBuilder.Entity<HistoricoRecado>());
            new RascunhoFornecedorColetaConfiguration().Configure(modelBuilder.Entity<RascunhoFornecedorColeta>());
            new FornecedorColetaConfiguration().Configure(modelBuilder.Entity<FornecedorColeta>());
            new ControleSeparacaoExpressaConfiguration().Configure(modelBuilder.Entity<ControleSeparacaoExpressa>());
            new RelacionaFciEntradaSaidaConfiguration().Configure(modelBuilder.Entity<RelacionaFciEntradaSaida>());
            new RelacionaPedidoAtacadoVarejoConfiguration().Configure(modelBuilder.Entity<RelacionaPedidoAtacadoVarejo>());
            new ItemPedidoServicoConfiguration().Configure(modelBuilder.Entity<ItemPedidoServico>());
            new ApuracaoCdNaoVinculadoConfiguration().Configure(modelBuilder.Entity<ApuracaoCdNaoVinculado>());
            new OperacaoEventualICMSLivroFiscalConfiguration().Configure(modelBuilder.Entity<OperacaoEventualICMSLivroFiscal>());
            new ControleLiquidacaoBoletoTecnoSpeedConfiguration().Configure(modelBuilder.Entity<ControleLiquidacaoBoletoTecnoSpeed>());
            new ControleLiquidacaoBoletoTecnoSpeedHistoricoConfiguration().Configure(modelBuilder.Entity<ControleLiquidacaoBoletoTecnoSpeedHistorico>());
            new LotePendenteEntradaConfiguration().Configure(modelBuilder.Entity<LotePendenteEntrada>());
            new MovimentoConfiguration().Configure(modelBuilder.Entity<Movimento>());
            // Here the configuration names are plural while the entity types are singular:
            // FiltrosRelatoriosConfiguration maps FiltroRelatorio, and the next two lines map
            // TipoTributacao and NaturezaProduto.
            new FiltrosRelatoriosConfiguration().Configure(modelBuilder.Entity<FiltroRelatorio>());
            new TiposTributacoesConfiguration().Configure(modelBuilder.Entity<TipoTributacao>());
            new NaturezasDoProdutoConfiguration().Configure(modelBuilder.Entity<NaturezaProduto>());
            new RejeicaoCustoOnlineConfiguration().Configure(modelBuilder.Entity<RejeicaoCustoOnline>());
            new MotivoRejeicaoCustoMedioConfiguration().Configure(modelBuilder.Entity<MotivoRejeicaoCustoMedio>());
            new FilaNFeConfiguration().Configure(modelBuilder.Entity<FilaNFe>());
            new FilaRetornoNFeConfiguration().Configure(modelBuilder.Entity<FilaRetornoNFe>());
            new TmpTriggerConfiguration().Configure(modelBuilder.Entity<TmpTrigger>());
            new ItemAutorizadoConfiguration().Configure(modelBuilder.Entity<ItemAutorizado>());
            new RelatoriosFavoritosConfiguration().Configure(modelBuilder.Entity<RelatoriosFavoritos>());
            new PlanoDeContasConfiguration().Configure(modelBuilder.Entity<PlanoDeContas>());
            new TpoContabilizaConfiguration().Configure(modelBuilder.Entity<TpoContabiliza>());
            // PromocaoResultDTO is mapped as a keyless type. EF Core never tracks its instances
            // and cannot insert, update or delete them, so it serves only to read results. Since
            // no DbSet property exposes it, reads go through Set<DTOs.PromocaoResultDTO>(), for
            // example with a raw SQL query. It is never in the change tracker, so it never reaches
            // the save hook.
            modelBuilder.Entity<DTOs.PromocaoResultDTO>().HasNoKey();
            new ControleReprocessamentoCMOnlineConfiguration().Configure(modelBuilder.Entity<ControleReprocessamentoCMOnline>());
            new ControleReprocessamentoCMOnlineHistoricoConfiguration().Configure(modelBuilder.Entity<ControleReprocessamentoCMOnlineHistorico>());
            new ControleConfirmacaoNFConfiguration().Configure(modelBuilder.Entity<ControleConfirmacaoNF>());
            new SenhaDeLiberacaoConfiguration().Configure(modelBuilder.Entity<SenhaDeLiberacao>());
            new ProdutoSemDisponibilidadeConfiguration().Configure(modelBuilder.Entity<ProdutoSemDisponibilidade>());
            // These three configuration classes end in Configuratios rather than Configuration.
            // They are applied like the rest, one per entity type.
            new CBSIBS_NacionalConfiguratios().Configure(modelBuilder.Entity<CBSIBS_Nacional>());
            new IBS_EstadualConfiguratios().Configure(modelBuilder.Entity<IBS_Estadual>());
            new IBS_MunicipalConfiguratios().Configure(modelBuilder.Entity<IBS_Municipal>());
            new SituacaoTributariaConfiguration().Configure(modelBuilder.Entity<SituacaoTributaria>());
            new ClassificacaoTributariaConfiguration().Configure(modelBuilder.Entity<ClassificacaoTributaria>());
            new ClassificacaoTributariaDetalheConfiguration().Configure(modelBuilder.Entity<ClassificacaoTributariaDetalhe>());
            new DadosItemTributosConfiguration().Configure(modelBuilder.Entity<DadosItemTributos>());
            new DadosNotaTributosConfiguration().Configure(modelBuilder.Entity<DadosNotaTributos>());
            new ModalidadeFreteConfiguration().Configure(modelBuilder.Entity<ModalidadeFrete>());
            new HistoricoAtendimentoExpedicaoConfiguration().Configure(modelBuilder.Entity<HistoricoAtendimentoExpedicao>());
            new CaracteristicaVolumeFaturamentoConfiguration().Configure(modelBuilder.Entity<CaracteristicaVolumeFaturamento>());
            new ControleMensageriaConfiguration().Configure(modelBuilder.Entity<ControleMensageria>());
            new ControleMensageriaHistoricoConfiguration().Configure(modelBuilder.Entity<ControleMensageriaHistorico>());
            new CobrancaPixAPrazoConfiguration().Configure(modelBuilder.Entity<CobrancaPixAPrazo>());
            new CobrancaPixAPrazoHistoricoConfiguration().Configure(modelBuilder.Entity<CobrancaPixAPrazoHistorico>());
            new ReferenciaNotaFiscalComplementarConfiguration().Configure(modelBuilder.Entity<ReferenciaNotaFiscalComplementar>());
            new CodigoNBSConfiguration().Configure(modelBuilder.Entity<CodigoNBS>());
            new ModeloMensagemConfiguration().Configure(modelBuilder.Entity<ModeloMensagem>());
            new EventoMensageriaConfiguration().Configure(modelBuilder.Entity<EventoMensageria>());
            new ControleCreditoIcmsAtivoPermanenteConfiguration().Configure(modelBuilder.Entity<ControleCreditoIcmsAtivoPermanente>());
            new ControleCreditoIcmsAtivoPermanenteHistoricoConfiguration().Configure(modelBuilder.Entity<ControleCreditoIcmsAtivoPermanenteHistorico>());
            new CadastroItemAtivoFixoConfiguration().Configure(modelBuilder.Entity<CadastroItemAtivoFixo>());
            new ContaContabilConfiguration().Configure(modelBuilder.Entity<ContaContabil>());
            new EventoNotaFiscalEletronicaConfiguration().Configure(modelBuilder.Entity<EventoNotaFiscalEletronica>());
            new EventoNotaFiscalEletronicaDetalheConfiguration().Configure(modelBuilder.Entity<EventoNotaFiscalEletronicaDetalhe>());
            new EventoNotaFiscalEletronicaHistoricoConfiguration().Configure(modelBuilder.Entity<EventoNotaFiscalEletronicaHistorico>());
            new TokenUsuarioConfiguration().Configure(modelBuilder.Entity<TokenUsuario>());
            new NotaFiscalSaidaCfoConfiguration().Configure(modelBuilder.Entity<NotaFiscalSaidaCfo>());
            new ContaAtivoFixoConfiguration().Configure(modelBuilder.Entity<ContaAtivoFixo>());
            new ControleCreditoIcmsAtivoPermanenteInconsistenciaConfiguration().Configure(modelBuilder.Entity<ControleCreditoIcmsAtivoPermanenteInconsistencia>());
            new MovimentacaoAtivoFixoConfiguration().Configure(modelBuilder.Entity<MovimentacaoAtivoFixo>());
            new ControleCreditoIcmsAtivoPermanenteItemConfiguration().Configure(modelBuilder.Entity<ControleCreditoIcmsAtivoPermanenteItem>());
            new ControleScriptInternoConfiguration().Configure(modelBuilder.Entity<ControleScriptInterno>());
            // A new entity type is mapped by adding a Configure call to this list. Because the
            // built model is cached, editing the list affects models built after the change, not
            // contexts already running in a process.
            new ControleSimplesRemessaConfiguration().Configure(modelBuilder.Entity<ControleSimplesRemessa>());
        }

        /// <summary>
        /// Runs for every instance as it is configured, including instances from ObterNovo. It adds
        /// no provider or connection, only optional logging, so the provider has to come from the
        /// options passed to the constructor.
        /// </summary>
        protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder)
        {
            // Where the flag comes from depends on the execution environment. When
            // ObterAmbienteDeExecucao._() returns Ambiente.DLL, the value is RenretraIni.Ler
            // called with "DllEnterprise" and "LogSql"; otherwise it is Env._ called with
            // "LOG_SQL". Only the exact string "S" enables logging, compared ordinally: "S" turns
            // it on, while "s", "N" or null leave it off. The flag is read each time a context is
            // configured, so changing it affects later instances, not existing ones.
            Func<bool> deveLogarSql = () => ObterAmbienteDeExecucao._() == Ambiente.DLL ? RenretraIni.Ler("DllEnterprise", "LogSql") == "S" : Env._("LOG_SQL") == "S";

            // The lambda is invoked right here, once per OnConfiguring call. Wrapping it in a Func
            // only packs the two-way choice into one expression.
            if (deveLogarSql())
            {
                // LogTo passes formatted messages to the callback, filtered to the single category
                // DbLoggerCategory.Query.Name and to Debug level or higher. Messages from every
                // other logger category are dropped by this filter.
                optionsBuilder
                    .LogTo(msg =>
                    {
                        // A new Logging.Log instance named "SQL" is created for each message and
                        // its Info method receives the text, so one object is created per logged
                        // query message.
                        new Logging.Log("SQL").Info(msg);
                    }, new[]
                    {
                        DbLoggerCategory.Query.Name
                    }, Microsoft.Extensions.Logging.LogLevel.Debug);
            }
        }

        /// <summary>
        /// Registers BlankTriggerAddingConvention in the convention set that EF Core uses while
        /// building the model. ConfigureConventions runs before OnModelCreating, and the convention
        /// then takes part in building the model. The factory ignores its argument and returns a
        /// new convention object for each model build, which with model caching is normally once
        /// per context type.
        /// </summary>
        protected override void ConfigureConventions
            (ModelConfigurationBuilder configurationBuilder)
            => configurationBuilder.Conventions.Add(_
                => new BlankTriggerAddingConvention());

        /// <summary>
        /// Overriding this overload also covers the parameterless SaveChanges(), since DbContext
        /// implements that one by calling this overload with true. The hook step therefore runs on
        /// every synchronous save path. The base call performs its own change detection, which
        /// picks up values the hook wrote.
        /// </summary>
        public override int SaveChanges(bool acceptAllChangesOnSuccess)
        {
            // Must run before base.SaveChanges, because the hook can change property values and
            // the base call builds its commands from the state detected afterwards. If the hook
            // throws, the base call never runs and nothing is sent to the database.
            ExecutarTratamentosAntesDeSalvar();
            return base.SaveChanges(acceptAllChangesOnSuccess);
        }

        /// <summary>
        /// Async counterpart: DbContext's SaveChangesAsync(CancellationToken) calls this overload
        /// with true, so every asynchronous save path comes through here. The method is not marked
        /// async, so the hook runs synchronously on the calling thread before any task exists.
        /// </summary>
        public override System.Threading.Tasks.Task<int> SaveChangesAsync(bool acceptAllChangesOnSuccess, System.Threading.CancellationToken cancellationToken = default)
        {
            // An exception from the hook is thrown directly from this call instead of being stored
            // in the returned task. The cancellation token is not observed during the hook; only
            // base.SaveChangesAsync receives it.
            ExecutarTratamentosAntesDeSalvar();
            return base.SaveChangesAsync(acceptAllChangesOnSuccess, cancellationToken);
        }

        /// <summary>
        /// Runs the entity hooks for pending inserts and updates. It forces one change detection
        /// pass, then turns automatic detection off so that reading entries and tracker calls the
        /// hooks make do not repeat full scans. The finally block turns detection back on so
        /// base.SaveChanges scans again and records the hooks' edits. Entities that are deleted or
        /// unchanged, or whose type does not implement IEntidadeTratavel, are skipped.
        /// </summary>
        private void ExecutarTratamentosAntesDeSalvar()
        {
            try
            {
                // Explicit detection is needed because, under EF Core's default snapshot tracking,
                // an entity edited through its property setters still reports Unchanged until the
                // tracker compares it with its snapshot. Without this call, an entity loaded and
                // then edited would fail the state filter below.
                ChangeTracker.DetectChanges();
                // With detection off, Entries<T>() below does not run its own DetectChanges. Calls
                // such as Entry() or Entries() that hooks make on this context do not re-scan the
                // tracker either.
                ChangeTracker.AutoDetectChangesEnabled = false;

                // The filter keeps only Added and Modified entries whose entity type implements
                // IEntidadeTratavel. LINQ's Where is lazy, so the tracker is read as the foreach
                // below walks it, not here.
                var entries = ChangeTracker.Entries<IEntidadeTratavel>().Where(e => e.State is EntityState.Added or EntityState.Modified);

                // The user is read once for the whole save, so every entity in one call sees the
                // same value. With no accessor set, the expression yields null and hooks receive
                // null.
                var usuario = UsuarioLogadoAccessor?.UsuarioLogado;

                // Hooks run in whatever order the tracker yields its entries, so one entity's hook
                // should not depend on another entity's hook having run first.
                foreach (var entry in entries)
                {
                    // Each entity sets its own fields through TratarCamposAntesDeSalvar, receiving
                    // the user, this context for lookups, and whether it is being inserted.
                    // Example: an entity just passed to Add arrives as Added, so the flag is true.
                    // An entity loaded from the database and then edited is Modified after
                    // detection, so the flag is false. If a hook throws, the loop stops, the
                    // finally block restores detection and the exception leaves SaveChanges before
                    // any database work.
                    entry.Entity.TratarCamposAntesDeSalvar(usuario, this, entry.State == EntityState.Added);
                }
            }
            finally
            {
                // Runs whether or not a hook throws. base.SaveChanges relies on detection being on
                // here so that it rescans and picks up the values the hooks just wrote.
                ChangeTracker.AutoDetectChangesEnabled = true;
            }
        }



        /// <summary>
        /// EF Core finds these DbSet properties by reflection, assigns them when the context is
        /// constructed, and adds each one's type to the model even without a Configure call. Unless
        /// a configuration sets a table name, EF Core's convention names the table after the
        /// property that exposes the type. Renaming a property can therefore change the mapped
        /// table.
        /// </summary>
        public DbSet<Models.Item> Itens { get; set; }
        public DbSet<Models.Endereco> Enderecos { get; set; }
        public DbSet<Models.Cidade> Cidades { get; set; }
        public DbSet<Models.Provincia> Provincias { get; set; }
        public DbSet<Models.Classificacao> Classificacoes { get; set; }
        public DbSet<Models.CaixaBancaria> CaixaBancaria { get; set; }
        public DbSet<Categoria> Categorias { get; set; }
        /// <summary>
        /// Entities added through this or any other set enter the Added state. On the next save,
        /// the hook receives true for its insert flag if the type implements IEntidadeTratavel.
        /// </summary>
        public DbSet<Usuario> Usuarios { get; set; }
        public DbSet<Aplicativo> Aplicativos { get; set; }
        public DbSet<Historico> Historicos { get; set; }
        public DbSet<Pessoa> Pessoas { get; set; }
        public DbSet<PessoaBancaria> PessoasBancarias { get; set; }
        public DbSet<Aditivo> Aditivos { get; set; }
        public DbSet<DadoAdicional> DadoAdicionais { get; set; }
        public DbSet<ApuracaoContabilFechamentoCaixa> ApuracoesContabeisFechamentoCaixa { get; set; }
        public DbSet<ApuracaoContabilFechamentoCaixaDetalhe> ApuracoesContabeisFechamentoCaixaDetalhe { get; set; }
        public DbSet<DetalheDeNota> DetalhesDeNota { get; set; }
        public DbSet<InsumoDocumentoDeOrigem> InsumosDocumentoDeOrigem { get; set; }
        public DbSet<TextoPadrao> TextosPadrao { get; set; }
        public DbSet<DestinoImovel> DestinoImoveis { get; set; }
        public DbSet<Comunicacao> Comunicacoes { get; set; }
        public DbSet<PessoaFisica> PessoasFisicas { get; set; }
        public DbSet<PessoaJuridica> PessoasJuridicas { get; set; }
        public DbSet<FaseObra> FasesObras { get; set; }
        public DbSet<TipoImovel> TiposImoveis { get; set; }
        public DbSet<Motivo> Motivos { get; set; }
        public DbSet<StatusObra> StatusObras { get; set; }
        public DbSet<Obra> Obras { get; set; }
        public DbSet<SessaoDeUso> SessoesDeUso { get; set; }
        public DbSet<SessaoAplicativo> SessoesAplicativo { get; set; }
        public DbSet<RelacionaObraDestinoImovel> RelacionamentosObrasDestinoImoveis { get; set; }
        public DbSet<RelacionaObraIndicador> RelacionamentosObrasIndicadores { get; set; }
        public DbSet<RelacionaObraLojaCompra> RelacionamentosObrasLojasCompras { get; set; }
        public DbSet<RelacionaObraPerdaVenda> RelacionamentosObrasMotivosPerdaVenda { get; set; }
        public DbSet<RelacionaObraTecnico> RelacionamentosObrasTecnicos { get; set; }
        public DbSet<RelacionaObraStatus> RelacionamentosObrasStatus { get; set; }
        public DbSet<ComissaoProfissional> ComissoesProfissionais { get; set; }
        public DbSet<LogOperacao> LogsDeOperacao { get; set; }
        public DbSet<Vendedor> Vendedores { get; set; }
        public DbSet<Descendencia> Descendencias { get; set; }
        public DbSet<Comprador> Compradores { get; set; }
        public DbSet<Representante> Representantes { get; set; }
        public DbSet<TPO> TPOs { get; set; }
        public DbSet<TpoIntegracao> TpoIntegracoes { get; set; }
        public DbSet<TpoInterferencia> TpoInterferencias { get; set; }
        public DbSet<DescendenciaTpo> DescendenciasTpo { get; set; }
        /// <summary>
        /// Find on a set first checks the entities this context already tracks and queries only
        /// when none has the key. Repeated key lookups within one context therefore return the same
        /// instance, including lookups a save hook makes through the context it receives.
        /// </summary>
        public DbSet<Produto> Produtos { get; set; }
        public DbSet<ProdutoComplemento> ProdutosComplemento { get; set; }
        public DbSet<ProdutoGesCad> ProdutosGesCad { get; set; }
        /// <summary>
        /// Queries over a set track their results by default. Editing a loaded Pedido and saving
        /// leaves it Modified after detection, so if its type implements IEntidadeTratavel it goes
        /// through the save hook with the insert flag false. Entities read with AsNoTracking are
        /// never seen by the hook unless they are attached to the context.
        /// </summary>
        public DbSet<Pedido> Pedidos { get; set; }
        public DbSet<PedidoFornecedor> PedidosFornecedores { get; set; }
        public DbSet<ItemPedidoFornecedor> ItensPedidoFornecedor { get; set; }
        public DbSet<ItemPedidoFornecedorComplemento> ItensPedidoFornecedorComplemento { get; set; }
        public DbSet<ItemRelacionado> ItensRelacionados { get; set; }
        public DbSet<Composicao> Composicoes { get; set; }
        public DbSet<ItemFilialEstoque> ItensFiliaisEstoque { get; set; }
        public DbSet<PrevisaoFornecedor> PrevisoesFornecedores { get; set; }
        public DbSet<PrevisaoFluxo> PrevisoesFluxo { get; set; }
        public DbSet<ChaveUnica> ChavesUnicas { get; set; }
        public DbSet<FilaImpressaoDanfe> FilaImpressaoDanfe { get; set; }
        public DbSet<DadosCobrancaNFE> DadosCobrancaNFE { get; set; }
        public DbSet<DadosPagamentoNFe> DadosPagamentoNFe { get; set; }
        public DbSet<TipoPagamento> TiposPagamento { get; set; }
        public DbSet<HistoricoNfe> HistoricosNfe { get; set; }
        public DbSet<Unidade> Unidades { get; set; }
        public DbSet<FormaDePagar> FormasDePagar { get; set; }
        public DbSet<Filial> Filiais { get; set; }
        public DbSet<Pesquisa> Pesquisas { get; set; }
        public DbSet<TipoPesquisa> TiposPesquisa { get; set; }
        public DbSet<Moeda> Moedas { get; set; }
        public DbSet<HistoricoPedidoCompra> HistoricosPedidosCompras { get; set; }
        public DbSet<Parcela> Parcelas { get; set; }
        public DbSet<Utilizacao> Utilizacoes { get; set; }
        public DbSet<Cep> CEPs { get; set; }
        public DbSet<Roteiro> Roteiros { get; set; }
        public DbSet<LocalRoteiro> LocaisRoteiro { get; set; }
        public DbSet<CrmPosNegocio> CrmPosNegocios { get; set; }
        public DbSet<CrmAtividade> CrmAtividades { get; set; }
        public DbSet<Agrupamento> Agrupamentos { get; set; }
        public DbSet<ComplementoPedidoVenda> ComplementosPedidosVendas { get; set; }
        public DbSet<Excluido> Excluidos { get; set; }
        public DbSet<Mensagem> Mensagens { get; set; }
        public DbSet<ClassificacaoFiscal> ClassificacoesFiscais { get; set; }
        public DbSet<OrigemProduto> OrigensProduto { get; set; }
        public DbSet<OrigemProduto> OrigensProdutos { get; set; }
        public DbSet<CodigoCEST> CodigosCEST { get; set; }
        public DbSet<StatusProduto> StatusProdutos { get; set; }
        public DbSet<ClassificacaoProduto> ClassificacoesProdutos { get; set; }
        public DbSet<ReferenciaDeProduto> ReferenciasDeProdutos { get; set; }
        public DbSet<ComponenteDasTintas> ComponenteDasTintas { get; set; }
        public DbSet<EmbalagemTinta> EmbalagensTintas { get; set; }
        public DbSet<ContagemFisica> ContagensFisicas { get; set; }
        public DbSet<NotaFiscalSaida> NotasFiscaisSaidas { get; set; }
        public DbSet<ItemNotaFiscalSaida> ItensNotasFiscaisSaidas { get; set; }
        public DbSet<ProdutoForaEstoque> ProdutosForaEstoque { get; set; }
        public DbSet<NotaFiscalEntrada> NotasFiscaisEntradas { get; set; }
        public DbSet<ItemNotaFiscalEntrada> ItensNotasFiscaisEntradas { get; set; }
        public DbSet<ItemPedido> ItensPedidos { get; set; }
        public DbSet<ItemPedidoComplemento> ItensPedidosComplemento { get; set; }
        public DbSet<ControleExclusividade> ControleExclusividades { get; set; }
        public DbSet<ProdutoSimilar> ProdutosSimilares { get; set; }
        public DbSet<ProdutoFornecedor> ProdutosFornecedores { get; set; }
        public DbSet<ContaAssociadaProduto> ContasAssociadasProdutos { get; set; }
        public DbSet<RelacionaAreaDeVendasProduto> RelacionaAreasDeVendasProdutos { get; set; }
        public DbSet<AreaDeVendas> AreasDeVendas { get; set; }
        public DbSet<ProdutoAplicacaoVeiculo> ProdutosAplicacoesVeiculos { get; set; }
        public DbSet<ImagemProduto> ImagensProdutos { get; set; }
        public DbSet<ImagemProdutoEcommerce> ImagensProdutosECommerce { get; set; }
        public DbSet<ImagemSkuProdutoEcommerce> ImagensSkusProdutosECommerce { get; set; }
        public DbSet<PreCadastroProduto> PreCadastrosProdutos { get; set; }
        public DbSet<Insumo> Insumos { get; set; }
        public DbSet<DetalheSolicitacao> DetalhesSolicitacoes { get; set; }
        public DbSet<ItemOrcado> ItensOrcados { get; set; }
        public DbSet<ProdutoECommerce> ProdutosECommerce { get; set; }
        public DbSet<SkuProdutoECommerce> SkusProdutosECommerce { get; set; }
        public DbSet<MarcaECommerce> MarcasECommerce { get; set; }
        public DbSet<CategoriaECommerce> CategoriasECommerce { get; set; }
        public DbSet<ProdutoCategoriaECommerce> ProdutosCategoriasECommerce { get; set; }
        public DbSet<CaracteristicaECommerce> CaracteristicasECommerce { get; set; }
        public DbSet<ValorCaracteristicaECommerce> ValoresCaracteristicaECommerce { get; set; }
        public DbSet<CaracteristicaECommerceCatalogo> CaracteristicasECommerceCatalogo { get; set; }
        public DbSet<SubCategoriaECommerce> SubCategoriasECommercece { get; set; }
        public DbSet<DepartamentoECommerce> DepartamentosECommerce { get; set; }
        public DbSet<PlataformaECommerce> PlataformasECommerce { get; set; }
        public DbSet<ModalidadeFreteVTEX> ModalidadesFreteVTEX { get; set; }
        public DbSet<ParametroECommerce> ParametrosECommerce { get; set; }
        public DbSet<ParametrizacaoECommerce> ParametrizacoesECommerce { get; set; }
        public DbSet<PrefixoGTIN> PrefixosGTIN { get; set; }
        public DbSet<VolumeProduto> VolumesProdutos { get; set; }
        public DbSet<Semente> Sementes { get; set; }
        public DbSet<MuLogIntegracaoSite> MuLogsIntegracoesSite { get; set; }
        public DbSet<EstoqueArmazemECommerce> EstoquesArmazensECommerce { get; set; }
        public DbSet<ArmazemECommerce> ArmazensECommerce { get; set; }
        public DbSet<Empresa> Empresa { get; set; }
        public DbSet<DadosNotaNfe> DadosNotaNfe { get; set; }
        public DbSet<Transportadora> Transportadoras { get; set; }
        public DbSet<ClienteNota> ClienteNota { get; set; }
        public DbSet<ComplementoNotaFiscalFaturamento> ComplementoNotaFiscalFaturamento { get; set; }
        public DbSet<MUEFDPContabilista> MUEFDPContabilista { get; set; }
        public DbSet<DadosTransporteNfe> DadosTransporteNfe { get; set; }
        public DbSet<ManifestoCarga> ManifestoCarga { get; set; }
        public DbSet<ManifestoCargaCondutor> ManifestoCargaCondutor { get; set; }
        public DbSet<ManifestoCargaReboque> ManifestoCargaReboque { get; set; }
        public DbSet<MUSPEDCTBSignatario> MUSPEDCTBSignatario { get; set; }
        public DbSet<ReinfR1000> ReinfR1000 { get; set; }
        public DbSet<ReinfR2099> ReinfR2099 { get; set; }
        public DbSet<TransportadoraCondutor> TransportadoraCondutores { get; set; }
        public DbSet<TransportadoraMotorista> TransportadoraMotoristas { get; set; }
        public DbSet<MUSPEDCTBDadosAdicionais> MUSPEDCTBDadosAdicionais { get; set; }
        public DbSet<MUSPEDCTBParticpante> MUSPEDCTBParticpante { get; set; }
        public DbSet<VendaRegistradaCaixa> VendasRegistradasCaixa { get; set; }
        public DbSet<LancamentoRecebimentoDocumentoAVista> LancamentosRecebimentosDocumentosAVista { get; set; }
        public DbSet<DadosLocalNFe> DadosLocaisNFe { get; set; }
        public DbSet<EntregaCliente> EntregasCliente { get; set; }
        public DbSet<TipoFreteProduto> TiposFreteProdutos { get; set; }
        public DbSet<TipoFrete> TipoFrete { get; set; }
        public DbSet<CupomDesconto> CuponsDesconto { get; set; }
        public DbSet<CupomDescontoFilial> FiliaisCuponsDesconto { get; set; }
        public DbSet<CupomDescontoProduto> ProdutosCuponsDesconto { get; set; }
        public DbSet<CupomDescontoControle> ControlesCuponsDesconto { get; set; }
        public DbSet<ProcessamentoNeoCredit> ProcessamentosNeoCredit { get; set; }
        public DbSet<HistoricoProcessamentoNeoCredit> HistoricosProcessamentosNeoCredit { get; set; }
        public DbSet<HistoricoPedido> HistoricosPedidos { get; set; }
        public DbSet<FichaDeCredito> FichasDeCredito { get; set; }
        public DbSet<Modulo> Modulos { get; set; }
        public DbSet<Funcionalidade> Funcionalidades { get; set; }
        public DbSet<Acao> Acoes { get; set; }
        public DbSet<UsuarioFuncionalidadeAcao> UsuariosFuncionalidadesAcoes { get; set; }
        public DbSet<ItemDepositoEstoque> ItensDepositosEstoque { get; set; }
        public DbSet<LoteProduto> LotesProdutos { get; set; }
        public DbSet<MovimentacaoLoteProduto> MovimentacoesLotesProdutos { get; set; }
        public DbSet<HistoricoLoteProduto> HistoricosLotesProdutos { get; set; }
        public DbSet<ComplementoNotaFiscalEntrada> ComplementosNotaFiscalEntrada { get; set; }
        public DbSet<ComplementoNotaFiscalSaida> ComplementosNotaFiscalSaida { get; set; }
        public DbSet<ControleIntegracao> ControlesIntegracoes { get; set; }
        public DbSet<ItemFaturado> ItensFaturados { get; set; }
        public DbSet<ReservaLoteProduto> ReservasLotesProdutos { get; set; }
        public DbSet<Deposito> Depositos { get; set; }
        public DbSet<CaracteristicaVolumePedido> CaracteristicaVolumePedido { get; set; }
        public DbSet<RelacionaObraFase> RelacionamentosObrasFases { get; set; }
        public DbSet<Atributo> Atributos { get; set; }
        public DbSet<NotaEletronicaXml> NotasEletronicaXml { get; set; }
        public DbSet<LogCatalogoPadrao> LogsCatalogoPadrao { get; set; }
        public DbSet<ControleBoletoEmail> ControleBoletosEmail { get; set; }
        public DbSet<ControleCashback> ControleCashbacks { get; set; }
        public DbSet<ControleCashbackDetalhe> ControleCashbacksDetalhes { get; set; }
        public DbSet<HistoricoBoletoEmail> HistoricosBoletosEmails { get; set; }
        public DbSet<CanalVenda> CanaisVenda { get; set; }
        public DbSet<OrdemProducaoItemPedido> OrdemProducaoItensPedido { get; set; }
        public DbSet<OrdemProducao> OrdensProducao { get; set; }
        public DbSet<HistoricoOrdemProducao> HistoricosOrdemProducao { get; set; }
        public DbSet<LogOperacaoEntradaSaida> LogsOperacaoEntradaSaida { get; set; }
        public DbSet<Carga> Cargas { get; set; }
        /// <summary>
        /// ConferenciasItensSemLote exposes ConfereSaidaSemLote, mapped by
        /// ConfereSemLoteConfiguration. Its with-lote counterpart, ConferenciasItensComLote,
        /// appears further down rather than beside it.
        /// </summary>
        public DbSet<ConfereSaidaSemLote> ConferenciasItensSemLote { get; set; }
        /// <summary>
        /// SenhaLiberacoes exposes SenhaLiberacao, a different entity type from SenhaDeLiberacao,
        /// which is exposed further down as Liberacoes. Each type has its own configuration call.
        /// </summary>
        public DbSet<SenhaLiberacao> SenhaLiberacoes { get; set; }
        public DbSet<FechamentoCaixa> FechamentoCaixas { get; set; }
        public DbSet<LogOperadorCaixa> LogOperadorCaixas { get; set; }
        public DbSet<PrevisaoPedido> PrevisoesPedidos { get; set; }
        public DbSet<Anexo> Anexos { get; set; }
        public DbSet<ItemExterno> ItensExternos { get; set; }
        public DbSet<CarenciaParcela> CarenciasParcelas { get; set; }
        public DbSet<ParcelaPlano> ParcelasPlanos { get; set; }
        public DbSet<PlanoPagamento> PlanosPagamentos { get; set; }
        public DbSet<DadosItemNFe> DadosItemNFe { get; set; }
        public DbSet<CadastroCFOP> CadastrosCFOP { get; set; }
        public DbSet<CodigoANP> CodigosANP { get; set; }
        public DbSet<InventarioColetor> InventariosColetores { get; set; }
        public DbSet<ConfereSaidaComLote> ConferenciasItensComLote { get; set; }
        public DbSet<RelacionaPedidoCompraOrcamento> RelacionaPedidosCompraOrcamentos { get; set; }
        public DbSet<ProdutoPromocao> ProdutosPromocoes { get; set; }
        public DbSet<LotePromocao> LotesPromocoes { get; set; }
        public DbSet<Pagamento> Pagamentos { get; set; }
        public DbSet<Encargo> Encargos { get; set; }
        public DbSet<AcaoFinanceira> AcoesFinanceiras { get; set; }
        public DbSet<ContaAReceber> ContasAReceber { get; set; }
        public DbSet<DocumentoDeOrigem> DocumentosDeOrigem { get; set; }
        public DbSet<AtoFinanceiro> AtosFinanceiros { get; set; }
        public DbSet<TransacaoCartao> TransacoesCartoes { get; set; }
        public DbSet<FatoFinanceiro> FatosFinanceiros { get; set; }
        public DbSet<FatoContabil> FatosContabeis { get; set; }
        public DbSet<AditivoFaixa> AditivosFaixas { get; set; }
        public DbSet<TipoDocumentoUsuario> TiposDocumentosUsuarios { get; set; }
        public DbSet<Calendario> Calendarios { get; set; }
        public DbSet<DiaDiferente> DiasDiferentes { get; set; }
        public DbSet<Expedicao> Expedicoes { get; set; }
        public DbSet<EncerramentoCustoMedioDiarioFilial> EncerramentosCustoMedioDiarioFiliais { get; set; }
        public DbSet<EncerramentoCustoMedioDiarioDeposito> EncerramentosCustoMedioDiarioDepositos { get; set; }
        public DbSet<EncerramentoCustoMedioDiario> EncerramentosCustoMedioDiario { get; set; }
        public DbSet<LogRecalculoCustoMedioOnline> LogsRecalculosCustoMedioOnline { get; set; }
        public DbSet<OcorrenciaSistema> OcorrenciasSistema { get; set; }
        public DbSet<ContaAPagar> ContasAPagar { get; set; }
        public DbSet<EncerramentoMensalCustoMedioFilial> EncerramentosMensaisCustoMedioFilial { get; set; }
        public DbSet<TipoDocumento> TiposDocumentos { get; set; }
        public DbSet<TipoDocumentoAuxiliar> TiposDocumentosAuxiliar { get; set; }
        public DbSet<TransacaoCartao> TransacoesCartao { get; set; }
        public DbSet<Acompanhamento> Acompanhamento { get; set; }
        public DbSet<LivroFiscalImpostoRenda> LivrosFiscaisImpostoRenda { get; set; }
        public DbSet<ComplementoFiscalPisCofins> ComplementosFiscaisPisCofins { get; set; }
        public DbSet<AcompanhamentoBoleto> AcompanhamentoBoletos { get; set; }
        public DbSet<DivisaoVenda> DivisoesVendas { get; set; }
        public DbSet<FonteReceita> FontesReceitas { get; set; }
        public DbSet<FonteReceitaVinculo> FontesReceitasVinculos { get; set; }
        public DbSet<StatusItem> StatusItens { get; set; }
        public DbSet<LancamentoRecebimentoDocumentoAPrazo> LancamentosRecebimentosDocumentosAPrazo { get; set; }
        public DbSet<Promocao> Promocoes { get; set; }
        public DbSet<ItemAutorizado> ItensAutorizado { get; set; }
        public DbSet<PromocaoPlano> PromocoesPlano { get; set; }
        public DbSet<PromocaoCliente> PromocoesCliente { get; set; }
        public DbSet<ClienteCadastrado> ClientesCadastrados { get; set; }
        public DbSet<ProdutoPromocao> ProdutosPromocao { get; set; }
        public DbSet<ItemNotaFiscalSaidaComplemento> ItensNotaFiscalSaidaComplemento { get; set; }
        public DbSet<ItemNotaFiscalEntradaComplemento> ItensNotaFiscalEntradaComplemento { get; set; }
        public DbSet<AtendePedidoCompra> AtendePedidosCompra { get; set; }
        public DbSet<ParametroIntegracaoTerceiro> ParametroIntegracaoTerceiros { get; set; }
        public DbSet<ConferePedidoItem> ConferePedidoItens { get; set; }
        public DbSet<ConferePedidoItemLote> ConferePedidoItensLote { get; set; }
        public DbSet<ConferePedidoLista> ConferePedidoListas { get; set; }
        public DbSet<ContaReceberCheque> ContasReceberCheques { get; set; }
        /// <summary>
        /// Remove on a set marks the entity Deleted. Deleted entries fail the save hook's state
        /// filter, so no pre-save handling runs for deletions made through this or any other set.
        /// </summary>
        public DbSet<PedidoECommerce> PedidosECommerce { get; set; }
        public DbSet<ParametroGeral> ParametrosGerais { get; set; }
        public DbSet<GrupoUsuario> GruposUsuario { get; set; }
        public DbSet<UsuarioGrupo> UsuariosGrupo { get; set; }

        public DbSet<ProdutoFormula> ProdutosFormulas { get; set; }

        public DbSet<ItemConhecimentoTransporte> ItensConhecimentoTransporte { get; set; }
        public DbSet<LogECF> LogsECF { get; set; }
        public DbSet<AgendamentoIntercompany> AgendamentosIntercompany { get; set; }
        public DbSet<Models.ConfiguracaoInterCompany> ConfiguracoesInterCompany { get; set; }
        public DbSet<ChequeAVistaFrenteLoja> ChequesAVistaFrenteLoja { get; set; }
        public DbSet<SenhaLiberacaoDescontoAcrescimo> SenhaLiberacoesDescontosAcrescimos { get; set; }
        public DbSet<ControleLiberacao> ControleLiberacoes { get; set; }
        public DbSet<HistoricoRecado> HistoricoRecado { get; set; }
        public DbSet<RascunhoFornecedorColeta> RascunhoFornecedorColeta { get; set; }
        public DbSet<FornecedorColeta> FornecedorColeta { get; set; }
        public DbSet<ItemPedidoEmpenho> ItensPedidosEmpenho { get; set; }
        public DbSet<BaseCalculoFaturamento> BasesCalculoFaturamento { get; set; }
        public DbSet<Estado> Estados { get; set; }
        public DbSet<ControleDeObjetos> ControlesDeObjetos { get; set; }
        public DbSet<CustoMedioPonderado> CustosMediosPonderado { get; set; }
        public DbSet<LocalFisico> LocaisFisicos { get; set; }
        public DbSet<ProdutoLocalFilial> ProdutosLocaisFiliais { get; set; }
        public DbSet<TextoLivre> TextosLivres { get; set; }
        public DbSet<FretePesoOuCubagem> FretesPesosOuCubagens { get; set; }
        public DbSet<CapacidadeDeCarga> CapacidadesDeCargas { get; set; }
        public DbSet<CapacidadeDeCargaRota> CapacidadesDeCargasRotas { get; set; }
        public DbSet<CapacidadeCargaTipoFrete> CapacidadesCargasTiposFretes { get; set; }
        public DbSet<ControleSeparacaoExpressa> ControlesSeparacoesExpressas { get; set; }
        public DbSet<RelacionaFciEntradaSaida> RelacionaFciEntradasSaidas { get; set; }
        public DbSet<RelacionaPedidoAtacadoVarejo> RelacionaPedidosAtacadosVarejos { get; set; }

        public DbSet<ItemPedidoServico> ItensPedidosServicos { get; set; }
        public DbSet<ApuracaoCdNaoVinculado> ApuracoesCdNaoVinculado { get; set; }
        public DbSet<OperacaoEventualICMSLivroFiscal> OperacoesEventuaisICMSLivroFiscal { get; set; }
        public DbSet<ControleLiquidacaoBoletoTecnoSpeed> ControlesLiquidacoesBoletosTecnoSpeed { get; set; }
        public DbSet<ControleLiquidacaoBoletoTecnoSpeedHistorico> ControlesLiquidacoesBoletosTecnoSpeedHistoricos { get; set; }
        public DbSet<LotePendenteEntrada> LotesPendentesEntrada { get; set; }
        public DbSet<Movimento> Movimentos { get; set; }

        public DbSet<FiltroRelatorio> FiltrosRelatorios { get; set; }

        public DbSet<TipoTributacao> TiposTributacao { get; set; }
        public DbSet<NaturezaProduto> NaturezasProduto { get; set; }
        public DbSet<RejeicaoCustoOnline> RejeicoesCustoOnline { get; set; }
        public DbSet<MotivoRejeicaoCustoMedio> MotivosRejeicaoCustoMedio { get; set; }
        public DbSet<FilaNFe> FilaNFe { get; set; }
        public DbSet<FilaRetornoNFe> FilaRetornoNFe { get; set; }
        public DbSet<TmpTrigger> TmpsTrigger { get; set; }
        public DbSet<ItemAutorizado> ItensAutorizados { get; set; }
        public DbSet<RelatoriosFavoritos> RelatoriosFavoritos { get; set; }

        public DbSet<PlanoDeContas> PlanosDeContas { get; set; }
        public DbSet<TpoContabiliza> TpoContabiliza { get; set; }
        /// <summary>
        /// Changes made through any set reach the database only when SaveChanges or
        /// SaveChangesAsync is called on this same instance. A context from ObterNovo has its own
        /// tracker, so entities loaded and edited here are not saved by calling SaveChanges on the
        /// clone.
        /// </summary>
        public DbSet<ControleReprocessamentoCMOnline> ControleReprocessamentosCMOnline { get; set; }
        public DbSet<ControleReprocessamentoCMOnlineHistorico> ControleReprocessamentosCMOnlineHistorico { get; set; }
        public DbSet<ControleConfirmacaoNF> ControleConfirmacoesNF { get; set; }
        /// <summary>
        /// Liberacoes exposes SenhaDeLiberacao, not SenhaLiberacao. The property name does not
        /// follow the entity name, so search by type when looking for its uses.
        /// </summary>
        public DbSet<SenhaDeLiberacao> Liberacoes { get; set; }
        public DbSet<ProdutoSemDisponibilidade> ProdutosSemDisponibilidade { get; set; }
        public DbSet<CBSIBS_Nacional> CBSIBS_Nacionais { get; set; }
        public DbSet<IBS_Estadual> IBS_Estaduais { get; set; }
        public DbSet<IBS_Municipal> IBS_Municipais { get; set; }
        public DbSet<SituacaoTributaria> SituacoesTributarias { get; set; }
        public DbSet<ClassificacaoTributaria> ClassificacoesTributarias { get; set; }
        public DbSet<ClassificacaoTributariaDetalhe> ClassificacaoTributariaDetalhes { get; set; }
        public DbSet<DadosItemTributos> DadosItensTributos { get; set; }
        public DbSet<DadosNotaTributos> DadosNotasTributos { get; set; }
        public DbSet<ModalidadeFrete> ModalidadesFrete { get; set; }
        public DbSet<ReferenciaNotaFiscalComplementar> ReferenciasNotasFiscaisComplementares { get; set; }
        public DbSet<HistoricoAtendimentoExpedicao> HistoricosAtendimentosExpedicao { get; set; }
        public DbSet<CaracteristicaVolumeFaturamento> CaracteristicasVolumeFaturamento { get; set; }
        public DbSet<ControleMensageria> ControleMensageria { get; set; }
        public DbSet<ControleMensageriaHistorico> ControleMensageriaHistorico { get; set; }
        public DbSet<CobrancaPixAPrazo> CobrancasPixAPrazo { get; set; }
        public DbSet<CobrancaPixAPrazoHistorico> CobrancasPixAPrazoHistorico { get; set; }
        public DbSet<CodigoNBS> CodigosNBS { get; set; }
        public DbSet<ModeloMensagem> ModelosMensagens { get; set; }
        public DbSet<EventoMensageria> EventosMensagerias { get; set; }
        public DbSet<TokenUsuario> TokenUsuario { get; set; }
        public DbSet<ControleCreditoIcmsAtivoPermanente> ControleCreditoIcmsAtivoPermanente { get; set; }
        public DbSet<ControleCreditoIcmsAtivoPermanenteHistorico> ControleCreditoIcmsAtivoPermanenteHistorico { get; set; }
        public DbSet<CadastroItemAtivoFixo> CadastroItensAtivoFixo { get; set; }
        public DbSet<ContaContabil> ContasContabeis { get; set; }
        public DbSet<EventoNotaFiscalEletronica> EventosNotaFiscalEletronica { get; set; }
        public DbSet<EventoNotaFiscalEletronicaDetalhe> DetalhesEventoNotaFiscalEletronica { get; set; }
        public DbSet<EventoNotaFiscalEletronicaHistorico> HistoricosEventoNotaFiscalEletronica { get; set; }
        public DbSet<NotaFiscalSaidaCfo> NotasFiscaisSaidasCfos { get; set; }
        public DbSet<ContaAtivoFixo> ContasAtivoFixo { get; set; }
        public DbSet<ControleCreditoIcmsAtivoPermanenteInconsistencia> ControleCreditoIcmsAtivoPermanenteInconsistencias { get; set; }
        public DbSet<MovimentacaoAtivoFixo> MovimentacoesAtivoFixo { get; set; }
        public DbSet<ControleCreditoIcmsAtivoPermanenteItem> ControleCreditoIcmsAtivoPermanenteItens { get; set; }
        public DbSet<ControleScriptInterno> ControleScriptInterno { get; set; }
        /// <summary>
        /// A new entity type needs a Configure call in OnModelCreating and, if callers want a named
        /// entry point, a DbSet here; either one alone puts the type in the model. Because the
        /// model is cached per context type, the change applies to models built afterwards.
        /// </summary>
        public DbSet<ControleSimplesRemessa> ControleSimplesRemessa { get; set; }
    }

   
}
