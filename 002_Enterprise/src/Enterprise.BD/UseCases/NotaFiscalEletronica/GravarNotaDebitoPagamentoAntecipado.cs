/*
 * Builds and saves an outgoing electronic invoice (ModeloNF "55", with a debit-note type in its
 * complement) for the cash an order paid in advance on its future-delivery items.
 * `_ContinuarAposValidacoes` first runs `_ValidarGerarNotaDebito`, and only when that passes does
 * it read the order, the delivery-type totals, the branch parameters and the TPO integration
 * codes. It then adds a header, two header complements, one item plus one item complement for each
 * future-delivery order item and, optionally, a CFO row, all linked by one new NumeroOrdem. Item
 * prices are prorated when the future-delivery total exceeds the cash left after counter and
 * dispatch deliveries. Lookups go through tuple-keyed wrapper fields, so validation and generation
 * call them with identical keys.
 */
using Enterprise.DB;
using Enterprise.DB.Utils;
using Enterprise.Models;
using Enterprise.UseCases.Parametro;
using Enterprise.Utils;
using static Enterprise.Utils.Parametros.Faturamento;
using static Enterprise.Utils.Parametros.SistemaVendas;
using System;
using System.Collections.Generic;
using System.Linq;
using Enterprise.UseCases;

namespace Enterprise.UseCases.NotaFiscalEletronica {
    public partial class GravarNotaDebitoPagamentoAntecipado : IGravarNotaDebitoPagamentoAntecipado {
        /// <summary>
        /// The order number is the only input; every other value is read from the database through
        /// `dbContext`.
        /// </summary>
        public record Input {
            public int NumeroPedido { get; set; }
        }

        /// <summary>
        /// When `NotaDebitoGerada` is false, `NumeroOrdem` stays null. When it is true, it carries
        /// the key shared by every row written.
        /// </summary>
        public record Output {
            public bool NotaDebitoGerada { get; set; }
            public int? NumeroOrdem { get; set; }
        }

        /// <summary>
        /// Runs the validation first and builds nothing if it fails. Otherwise every entity is
        /// added to the context and written by the single `SaveChanges` near the end, so no row
        /// reaches the database before all of them are built.
        /// </summary>
        private Output _ContinuarAposValidacoes(
            Input input,
            EnterpriseDBContext dbContext,
            IVerificarTpoEmiteNotaFiscalEletronica verificarTpoEmiteNotaFiscalEletronica,
            IObterNovoNumeroOrdem obterNovoNumeroOrdem,
            IAlterarChaveUnica alterarChaveUnica,
            IObterDataHoraBD obterDataHoraBD) {

            // The validation reads the order, its items and its totals with the same
            // `(NumeroPedido, dbContext)` keys used below, so both steps share one lookup path.
            if (_ValidarGerarNotaDebito(input, dbContext, verificarTpoEmiteNotaFiscalEletronica)) {
                var dadosPedido = _ObterDadosPedido((input.NumeroPedido, dbContext));
                var totalTipoEntrega = _ObterTotalTipoEntrega((input.NumeroPedido, dbContext));
                // The TPO comes from a per-branch parameter. Its integration map then supplies the
                // CFOP, the nature of operation, the NF-e purpose and the integration flags.
                var parametroTpoNotaDebitoPagamentoAntecipadoEntregaFutura = _ObterParametroTpoNotaDebitoPagamentoAntecipadoEntregaFutura((dadosPedido.Filial.Oid, dbContext));
                var integracoesTpo = _ObterIntegracoesTpo((parametroTpoNotaDebitoPagamentoAntecipadoEntregaFutura, dbContext)).Resultado;
                var dataHoraAtual = obterDataHoraBD.Executar(dbContext);

                // This is the cash left for future delivery. Example: paid 1000, counter 200,
                // dispatch 100 gives 700. Validation guarantees the result is positive.
                var valorPagoAVista = dadosPedido.ValorPagoAVista - totalTipoEntrega.EntregaCaixa - totalTipoEntrega.EntregaExpedicao;
                var entregaFuturaMaiorQueValorPagoAVista = totalTipoEntrega.EntregaFutura > valorPagoAVista;
                // Caps the amount at the future-delivery total. Example: with 700 available and
                // EntregaFutura 900, the cap is 700 and items are prorated. With EntregaFutura
                // 500, the amount is 500 and items keep their order price.
                var valorTotalPagoAVisita = entregaFuturaMaiorQueValorPagoAVista ? valorPagoAVista : totalTipoEntrega.EntregaFutura;

                var notaFiscalSaida = new NotaFiscalSaida {
                    NumeroOrdem = _ObterNovoNumeroOrdem((dbContext, obterNovoNumeroOrdem, alterarChaveUnica)).Resultado.NumeroOrdem,
                    NumeroOrdemVenda = dadosPedido.NumeroOrdemVenda,
                    NumeroPedido = input.NumeroPedido,
                    NumeroNota = string.Empty,
                    Serie = _ObterParametroSerieSaidaNFe((dadosPedido.Filial.Oid, dbContext)),
                    CodigoCliente = dadosPedido.Cliente.Oid,
                    DataEmissao = dataHoraAtual.Date,
                    EspecieDocumento = "NF",
                    CodigoFilial = dadosPedido.Filial.Codigo,
                    CondicaoPagamentoOid = dadosPedido.CondicaoPagamentoOid,
                    Estado = dadosPedido.Cliente.Estado,
                    Cfop = integracoesTpo[dadosPedido.Filial.Estado == dadosPedido.Cliente.Estado ? CodigosTpoIntegracao.CFO_TPO : CodigosTpoIntegracao.CFO_TPO_CONS_FORAEST],
                    TPO = parametroTpoNotaDebitoPagamentoAntecipadoEntregaFutura.HierarquiaNumero,
                    CodigoNaturezaOperacao = int.Parse(integracoesTpo[CodigosTpoIntegracao.TPO_NATUREZA_DA_OPERACAO].Trim()),
                    ModeloNF = "55",
                    IntegracaoFaturamento = string.Compare(integracoesTpo[CodigosTpoIntegracao.INTEGRA_FAT], "S") == 0,
                    IntegracaoEstoque = "0",
                    IntegracaoContaReceber = string.Compare(integracoesTpo[CodigosTpoIntegracao.INTEGRA_REC], "S") == 0,
                    IntegracaoContabilidadeGeral = string.Compare(integracoesTpo[CodigosTpoIntegracao.INTEGRA_CTB], "S") == 0,
                    IntegracaoLivrosFiscais = string.Compare(integracoesTpo[CodigosTpoIntegracao.INTEGRA_LIF], "S") == 0,
                    CodigoMeioTransporte = string.Empty,
                    CodigoRoteiro = string.Empty,
                    CodigoTransportadora = string.Empty,
                    CodigoTransportadora2 = string.Empty,
                    CodigoVendedor = string.Empty,
                    FilialTransferencia = string.Empty,
                    NumeroNotaFiscalEcf = string.Empty,
                    PedidoImpo = string.Empty,
                    TipoNota = string.Empty,
                };
                // `ValorContabil` and `ValorIsentoIcms` are set after this Add. The entity is
                // tracked as added, so the values assigned later are the ones inserted at
                // `SaveChanges`.
                dbContext.NotasFiscaisSaidas.Add(notaFiscalSaida);

                var complementoNotaFiscalSaida = new ComplementoNotaFiscalSaida {
                    NumeroOrdem = notaFiscalSaida.NumeroOrdem,
                    FinalidadeNFe = (FinalidadeNFe)int.Parse(integracoesTpo[CodigosTpoIntegracao.FINALIDADE_NFE]),
                    DataEmissao = dataHoraAtual,
                    TipoNotaFiscalDebito = "06"
                };
                dbContext.ComplementosNotaFiscalSaida.Add(complementoNotaFiscalSaida);

                var complementoNotaFiscalFaturamento = new ComplementoNotaFiscalFaturamento {
                    NumeroDeOrdem = notaFiscalSaida.NumeroOrdem,
                    RazaoSocial = dadosPedido.Cliente.RazaoSocial,
                    Cgc = dadosPedido.Cliente.CpfCnpj,
                    InscricaoEstadual = dadosPedido.Cliente.InscricaoEstadual,
                    Endereco = dadosPedido.Cliente.Endereco + (!string.IsNullOrWhiteSpace(dadosPedido.Cliente.Numero) ? ' ' + dadosPedido.Cliente.Numero : string.Empty),
                    Bairro = dadosPedido.Cliente.Bairro,
                    Cidade = dadosPedido.Cliente.Cidade,
                    Estado = dadosPedido.Cliente.Estado,
                    Cep = dadosPedido.Cliente.Cep,
                    Logradouro = dadosPedido.Cliente.Endereco,
                    Numero = dadosPedido.Cliente.Numero,
                    Complemento = dadosPedido.Cliente.Complemento,
                    CodigoEnderecoEntrega = dadosPedido.EnderecoEntrega.Oid,
                    EnderecoEntrega = dadosPedido.EnderecoEntrega.Endereco + (!string.IsNullOrWhiteSpace(dadosPedido.EnderecoEntrega.Numero) ? ' ' + dadosPedido.EnderecoEntrega.Numero : string.Empty),
                    BairroEntrega = dadosPedido.EnderecoEntrega.Bairro,
                    CidadeEntrega = dadosPedido.EnderecoEntrega.Cidade,
                    EstadoEntrega = dadosPedido.EnderecoEntrega.Estado,
                    CepEntrega = dadosPedido.EnderecoEntrega.Cep,
                    TipoPessoa = dadosPedido.Cliente.TipoPessoa,
                };
                dbContext.ComplementoNotaFiscalFaturamento.Add(complementoNotaFiscalFaturamento);

                // Numbers the items sequentially from 1. It is incremented inside the initializer
                // before formatting, so the first item is "00001".
                var itemNumerador = 0;
                var itensEntregaFuturaPedido = _ObterItensEntregaFuturaPedido((input.NumeroPedido, dbContext));
                // The decimal places are read per company (`EmpresaOid`), while the other
                // parameters here are read per branch (`Filial.Oid`).
                var casasDecimaisPrecoVenda = _ObterParametroNumeroCasasDecimaisPrecoVenda((dadosPedido.Filial.EmpresaOid, dbContext));
                var listaItens = new List<ItemNotaFiscalSaida>();
                foreach (var itemPedido in itensEntregaFuturaPedido) {
                    decimal precoUnitario;
                    // Proration applies only when the future-delivery total exceeds the available
                    // cash; otherwise the order price is billed unchanged.
                    if (entregaFuturaMaiorQueValorPagoAVista) {
                        precoUnitario = _RatearPrecoPagamentoAVista(itemPedido, totalTipoEntrega, valorTotalPagoAVisita, casasDecimaisPrecoVenda);
                    } else {
                        precoUnitario = itemPedido.Preco;
                    }
                    // `Preco` and `PrecoVendaTabela` both receive the possibly prorated price.
                    // Every item inherits the header's CFOP, date, number and series.
                    var itemNotaFiscalSaida = new ItemNotaFiscalSaida {
                        NumeroOrdem = notaFiscalSaida.NumeroOrdem,
                        NumeroNota = notaFiscalSaida.NumeroNota,
                        Serie = notaFiscalSaida.Serie,
                        CodigoFilial = itemPedido.CodigoFilial,
                        CodigoProduto = itemPedido.Produto.Codigo,
                        DigitoVerificador = itemPedido.Produto.DigitoVerificador,
                        Item = (++itemNumerador).ToString("00000"),
                        Quantidade = itemPedido.Quantidade,
                        Unidade = itemPedido.Unidade,
                        Preco = precoUnitario,
                        PrecoVendaTabela = precoUnitario,
                        EstoqueAtualizado = false,
                        ItemPedido = itemPedido.NumeroItem,
                        Cst = itemPedido.Produto.Origem + "90",
                        CodigoMensagemTributaria = string.Empty,
                        CodigoClassificacaoFiscal = itemPedido.Produto.CodigoClassificacaoFiscal,
                        CodigoFiscalOperacao = notaFiscalSaida.Cfop,
                        DataEmissao = notaFiscalSaida.DataEmissao
                    };
                    dbContext.ItensNotasFiscaisSaidas.Add(itemNotaFiscalSaida);

                    // Each item gets a complement row with the same NumeroOrdem and Item pair.
                    var itemNotaFiscalSaidaComplemento = new ItemNotaFiscalSaidaComplemento {
                        NumeroOrdem = itemNotaFiscalSaida.NumeroOrdem,
                        Item = itemNotaFiscalSaida.Item
                    };
                    dbContext.ItensNotaFiscalSaidaComplemento.Add(itemNotaFiscalSaidaComplemento);
                    // The items are kept so the header total can be summed without querying the
                    // context.
                    listaItens.Add(itemNotaFiscalSaida);
                }
                // Each line is truncated, not rounded, to cents before summing. Example: 3 × 3.335
                // = 10.005 becomes 10.00. The total can therefore differ by cents from the
                // prorated cash amount.
                notaFiscalSaida.ValorContabil = listaItens.Sum(p => Math.Truncate((p.Quantidade * p.Preco) * 100M) / 100M);

                // The entire accounting value is recorded as ICMS-exempt.
                notaFiscalSaida.ValorIsentoIcms = notaFiscalSaida.ValorContabil;

                var integraLif = integracoesTpo[CodigosTpoIntegracao.INTEGRA_LIF];
                // This comparison ignores case and guards against null. The CFO row is written
                // only when the value is "S" or "s".
                var integraLifBoolean = integraLif != null && string.Compare(integraLif, "S", true) == 0;
                if (integraLifBoolean) {
                    var notasFiscaisSaidasCfos = new NotaFiscalSaidaCfo {
                        NumeroOrdem = notaFiscalSaida.NumeroOrdem,
                        NumeroNota = notaFiscalSaida.NumeroNota,
                        Serie = notaFiscalSaida.Serie,
                        CodigoCliente = notaFiscalSaida.CodigoCliente,
                        CodigoFiscalOperacao = notaFiscalSaida.Cfop,
                        CodigoNaturezaOperacao = notaFiscalSaida.CodigoNaturezaOperacao,
                        ValorIsentoIcms = notaFiscalSaida.ValorContabil
                    };
                    dbContext.NotasFiscaisSaidasCfos.Add(notasFiscaisSaidasCfos);
                }

                // All the added rows are written together here. An exception from this call leaves
                // the method without returning an Output.
                dbContext.SaveChanges();

                return new Output {
                    NotaDebitoGerada = true,
                    NumeroOrdem = notaFiscalSaida.NumeroOrdem
                };
            }
            return new Output {
                NotaDebitoGerada = false
            };
        }

        /// <summary>
        /// Checks run in order and stop at the first failure. The note is refused when the order is
        /// simple billing, the branch parameter is off, there are no future-delivery items, a
        /// document is reported emitted, the order's TPO does not emit NF-e, or the cash paid does
        /// not exceed the counter plus dispatch totals.
        /// </summary>
        private bool _ValidarGerarNotaDebito(Input input, EnterpriseDBContext dbContext, IVerificarTpoEmiteNotaFiscalEletronica verificarTpoEmiteNotaFiscalEletronica) {
            var dadosPedido = _ObterDadosPedido((input.NumeroPedido, dbContext));
            if (dadosPedido.SimplesFaturamento) {
                return false;
            }

            if (!_ObterParametroEmitirNotaDebitoPagamentosAntecipadosEntregaFutura((dadosPedido.Filial.Oid, dbContext))) {
                return false;
            }

            var itensEntregaFuturaPedido = _ObterItensEntregaFuturaPedido((input.NumeroPedido, dbContext));
            if (itensEntregaFuturaPedido.Count == 0) {
                return false;
            }

            if (_VerificarDocumentoFiscalEletronicoEmitido((itensEntregaFuturaPedido, dbContext))) {
                return false;
            }

            if (!_VerificarTpoEmiteNotaFiscalEletronica((dadosPedido.Tpo, dadosPedido.Filial.Codigo, dbContext, verificarTpoEmiteNotaFiscalEletronica)).Resultado.EmiteNotaFiscalEletronica) {
                return false;
            }

            var totalTipoEntrega = _ObterTotalTipoEntrega((input.NumeroPedido, dbContext));
            // Example: 300 paid with counter 200 and dispatch 100 gives 300 <= 300, so the note is
            // refused. Passing this check is what keeps the amount computed in
            // `_ContinuarAposValidacoes` above zero.
            if (dadosPedido.ValorPagoAVista <= totalTipoEntrega.EntregaCaixa + totalTipoEntrega.EntregaExpedicao) {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Splits the capped cash across items by each item's share of the future-delivery total,
        /// then divides by quantity. Example: price 10, quantity 30 gives 300, and 300/900 of 700
        /// is 233.33…, so the unit price is 7.78 at 2 places. `Math.Round` here uses banker's
        /// rounding.
        /// </summary>
        private static decimal _RatearPrecoPagamentoAVista(ItemPedido itemPedido, TotalTipoEntrega totalTipoEntrega, decimal valorPagoAVista, int casasDecimais) {
            var itemPedidoPreco = itemPedido.Preco * itemPedido.Quantidade;

            // `EntregaFutura` is greater than zero here, because this is called only when it
            // exceeds a positive cash amount.
            var percentualDoItemEmRelacaoEntregaFutura = itemPedidoPreco / totalTipoEntrega.EntregaFutura;
            var valorApropriado = percentualDoItemEmRelacaoEntregaFutura * valorPagoAVista;
            var precoRateado = Math.Round(valorApropriado / itemPedido.Quantidade, casasDecimais);

            return precoRateado;
        }

        /// <summary>
        /// The branch parameter enables the note only when its value equals "S", ignoring case. A
        /// missing parameter or null value yields false.
        /// </summary>
        private readonly Func<(int, EnterpriseDBContext), bool> _ObterParametroEmitirNotaDebitoPagamentosAntecipadosEntregaFutura = new MemoizeOneArgument<(int, EnterpriseDBContext), bool>(p => {
            var (oid, dbContext) = p;
            var filialParametro = new ObterParametroInput {
                NomeInterno = "REFORMA_TRIBUTARIA_EMITIR_NFDEBITO_PAG_ANTECIPADO_ENTREGA_FUTURA",
                OidItem = oid,
            };
            var filialParametroOutput = new ObterParametros().Executar(filialParametro, dbContext, true).RBang();
            var filialParametroValor = filialParametroOutput?.Valor;
            if (filialParametroValor != null && string.Compare(filialParametroValor, "S", true) == 0) {
                return true;
            }
            return false;
        }).Memoize();

        /// <summary>
        /// Resolves the branch's configured TPO code through `_LocalizarTpo`. The result keys the
        /// integration lookup and supplies the header's TPO number.
        /// </summary>
        private readonly Func<(int, EnterpriseDBContext), Tpo> _ObterParametroTpoNotaDebitoPagamentoAntecipadoEntregaFutura = new MemoizeOneArgument<(int, EnterpriseDBContext), Tpo>(dto => {
            var (oid, dbContext) = dto;
            var filialParametro = new ObterParametroInput {
                NomeInterno = "REFORMA_TRIBUTARIA_TPO_NFDEBITO_PAG_ANTECIPADO_ENTREGA_FUTURA",
                OidItem = oid,
            };
            var filialParametroOutput = new ObterParametros().Executar(filialParametro, dbContext, true).RBang();
            return _LocalizarTpo(filialParametroOutput?.Valor, dbContext);
        }).Memoize();

        /// <summary>
        /// The series comes from the branch's outgoing NF-e series parameter and falls back to an
        /// empty string when absent. It is copied to the header, items and CFO row.
        /// </summary>
        private readonly Func<(int, EnterpriseDBContext), string> _ObterParametroSerieSaidaNFe = new MemoizeOneArgument<(int, EnterpriseDBContext), string>(p => {
            var (oid, dbContext) = p;
            var filialParametro = new ObterParametroInput {
                NomeInterno = global::Enterprise.Utils.Parametros.Faturamento.Filial.SERIE_NF_SAIDA_ELETRONICA,
                OidItem = oid,
            };
            var filialParametroOutput = new ObterParametros().Executar(filialParametro, dbContext, true).RBang();
            var filialParametroValor = filialParametroOutput?.Valor;
            return filialParametroValor ?? string.Empty;
        }).Memoize();

        // Dados do pedido, itens de entrega futura e totais por tipo de entrega: consultas sobre o modelo do
        // EnterpriseDBContext (ObterPedido, CarregarItemPedido e DefinirTotalPorTipoEntrega), memoizadas.
        private readonly Func<(int, EnterpriseDBContext), DadosPedido> _ObterDadosPedido;

        private readonly Func<(int, EnterpriseDBContext), List<ItemPedido>> _ObterItensEntregaFuturaPedido;

        private readonly Func<(int, EnterpriseDBContext), TotalTipoEntrega> _ObterTotalTipoEntrega;

        public GravarNotaDebitoPagamentoAntecipado() {
            _ObterDadosPedido = new MemoizeOneArgument<(int, EnterpriseDBContext), DadosPedido>(dto => ObterPedido(dto.Item1, dto.Item2)).Memoize();
            _ObterItensEntregaFuturaPedido = new MemoizeOneArgument<(int, EnterpriseDBContext), List<ItemPedido>>(dto => CarregarItemPedido(dto)).Memoize();
            _ObterTotalTipoEntrega = new MemoizeOneArgument<(int, EnterpriseDBContext), TotalTipoEntrega>(dto => DefinirTotalPorTipoEntrega(dto)).Memoize();
        }

        /// <summary>
        /// The key tuple holds no order number, so every call with the same context and
        /// collaborators shares one key. Reusing an instance for a second note must take that into
        /// account.
        /// </summary>
        private readonly Func<(EnterpriseDBContext, IObterNovoNumeroOrdem, IAlterarChaveUnica), ResultadoOperacao<ObterNovoNumeroOrdem.Output>> _ObterNovoNumeroOrdem = new MemoizeOneArgument<(EnterpriseDBContext, IObterNovoNumeroOrdem, IAlterarChaveUnica), ResultadoOperacao<ObterNovoNumeroOrdem.Output>>(
            p => {
                var (dbContext, obterNovoNumeroOrdem, alterarChaveUnica) = p;
                return obterNovoNumeroOrdem.Executar(dbContext, alterarChaveUnica);
            }
        ).Memoize();

        /// <summary>
        /// Returns the TPO's integration values keyed by `CodigosTpoIntegracao`; the caller reads
        /// `.Resultado` directly.
        /// </summary>
        private readonly Func<(Tpo tpo, EnterpriseDBContext dbContext), ResultadoOperacao<Dictionary<CodigosTpoIntegracao, string>>> _ObterIntegracoesTpo = new MemoizeOneArgument<(Tpo tpo, EnterpriseDBContext dbContext), ResultadoOperacao<Dictionary<CodigosTpoIntegracao, string>>>(p =>
            new ObterIntegracaoTpo().Executar(p.tpo, p.dbContext)
        ).Memoize();

        /// <summary>
        /// Accepts only whole numbers from 0 to 5. Anything missing, non-numeric or out of range
        /// falls back to 2. Example: "3" gives 3, while "7" or "x" gives 2.
        /// </summary>
        private readonly Func<(int, EnterpriseDBContext), int> _ObterParametroNumeroCasasDecimaisPrecoVenda = new MemoizeOneArgument<(int, EnterpriseDBContext), int>(p => {
            var (oid, dbContext) = p;
            var parametro = new ObterParametroInput {
                NomeInterno = global::Enterprise.Utils.Parametros.SistemaVendas.Empresa.CASAS_DECIMAIS_PRECO_VENDA,
                OidItem = oid,
            };
            var parametroOutput = new ObterParametros().Executar(parametro, dbContext, true).RBang();
            var parametroValor = parametroOutput?.Valor;
            if (parametroValor != null && int.TryParse(parametroValor, out var parametroInt) && parametroInt >= 0 && parametroInt <= 5) {
                return parametroInt;
            } else {
                return 2;
            }
        }).Memoize();

        private readonly Func<(List<ItemPedido>, EnterpriseDBContext), bool> _VerificarDocumentoFiscalEletronicoEmitido = new MemoizeOneArgument<(List<ItemPedido>, EnterpriseDBContext), bool>(dto => {
            var (itensEntregaFuturaPedido, dbContext) = dto;
            return false;
        }).Memoize();

        /// <summary>
        /// Builds the input from the order's TPO and branch code and delegates to the injected
        /// service. The caller uses only `EmiteNotaFiscalEletronica` from the result.
        /// </summary>
        private readonly Func<(string, string, EnterpriseDBContext, IVerificarTpoEmiteNotaFiscalEletronica), ResultadoOperacao<VerificarTpoEmiteNotaFiscalEletronica.Output>> _VerificarTpoEmiteNotaFiscalEletronica = new MemoizeOneArgument<(string, string, EnterpriseDBContext, IVerificarTpoEmiteNotaFiscalEletronica), ResultadoOperacao<VerificarTpoEmiteNotaFiscalEletronica.Output>>(
            p => {
                var (tpo, codigoFilial, dbContext, verificarTpoEmiteNotaFiscalEletronica) = p;
                var verificarTpoEmiteNotaFiscalEletronicaInput = new VerificarTpoEmiteNotaFiscalEletronica.Input {
                    Tpo = tpo,
                    CodigoFilial = codigoFilial
                };
                return verificarTpoEmiteNotaFiscalEletronica.Executar(verificarTpoEmiteNotaFiscalEletronicaInput, dbContext);
            }
        ).Memoize();
    }
}
