/*
 * Records a received payment. Each qualifying at-sight entry of the input becomes a credit
 * posting, with a card transaction where the branch asks for one, and then change and financial
 * facts are written. Executar wraps the work in a transaction and turns any exception into a
 * failed result after rollback. _Executar drives the entry loop, calls _LancarCheques at most
 * once, and then calls _TratarTrocoDocumentoAVista and _GravarFatoFinanceiro in that order.
 * Parameter lookups read branch or user settings through ObterParametros, and several are cached
 * per database context in static ConditionalWeakTables or in instance memoized delegates whose key
 * tuple includes the context.
 */
using Enterprise.DB.TransactionContext;
using Enterprise.Models;
using Enterprise.Oids;
using static Enterprise.Oids.Oid;
using Enterprise.UseCases.Parametro;
using Enterprise.UseCases.Sistema;
using Enterprise.UseCases.TipoDocumento.Utils;
using Enterprise.UseCases.TPO;
using Enterprise.UseCases.Usuario;
using Enterprise.Utils;
using static Enterprise.Utils.Parametros.NucleoComercial;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

namespace Enterprise.UseCases.Recebimento
{
    public partial class GravarDocumentoRecebido
    {
        /// <summary>
        /// Returns SUCESSO with the output only if every write in _Executar succeeded and Commit
        /// ran; an exception thrown in the try, Commit included, leads to Rollback and is mapped to
        /// a failed result by ObterResultadoOperacaoParaExcecao instead of being rethrown.
        /// </summary>
        public ResultadoOperacao<GravarDocumentoRecebidoOutput> Executar(GravarDocumentoRecebidoInput input, DB.EnterpriseDBContext dbContext, ITransactionContext transactionContext)
        {
            try
            {
                // The transaction is opened before _Executar because _Executar and its helpers
                // call SaveChanges many times; Commit and Rollback here are meant to treat those
                // saves as one unit.
                transactionContext.BeginTransaction(dbContext);

                // _Executar runs inside the initializer, so the result object is built only if it
                // returns without throwing.
                var resultado = new ResultadoOperacao<GravarDocumentoRecebidoOutput>
                {
                    Status = StatusOperacao.SUCESSO,
                    Resultado = _Executar(input, dbContext)
                };

                transactionContext.Commit();

                return resultado;
            }
            catch (Exception excecao)
            {
                transactionContext.Rollback();

                return ObterResultadoOperacaoParaExcecao<GravarDocumentoRecebidoOutput>.Obter(excecao);
            }
        }

        /// <summary>
        /// Walks input.RecebeAVista in order, posting one credit per qualifying entry and
        /// collecting card transactions that matched a no-TEF card of the input. Change and
        /// financial facts are written afterwards from the whole input, whichever entries qualified
        /// here.
        /// </summary>
        private GravarDocumentoRecebidoOutput _Executar(GravarDocumentoRecebidoInput input, DB.EnterpriseDBContext dbContext)
        {
            var output = new GravarDocumentoRecebidoOutput
            {
                CartaoSemTef = new List<GravarDocumentoRecebidoOutputCartaoSemTef>()
            };

            // Guards _LancarCheques so the cheque list is posted once per call even when several
            // non-manual entries reach that step.
            var chequesLancados = false;

            foreach (var recebeAVista in input.RecebeAVista)
            {
                // Zero-value entries produce no posting, no card transaction and no cheque launch.
                if (recebeAVista.Valor != decimal.Zero)
                {
                    // && binds tighter than ||, so an entry qualifies when Manual is 1, or when
                    // Manual is 0 with Valor at least ValorCheques, or on any return. Example:
                    // Manual 0, Valor 100, ValorCheques 150 is skipped unless Devolucao is set;
                    // any other Manual value passes only on a return.
                    if (recebeAVista.Manual == 1 || recebeAVista.Manual == 0 && recebeAVista.Valor >= recebeAVista.ValorCheques || input.Devolucao)
                    {
                        // Entries whose Tipo is the DOCUMENTO_APOIO category are skipped except on
                        // returns; the category Oid is looked up again for each entry.
                        if (recebeAVista.Tipo != _ObterOidCategoria(DOCUMENTO_APOIO, dbContext) || input.Devolucao)
                        {
                            decimal valor = recebeAVista.Valor;

                            // On returns the value is posted unchanged and cheques are never
                            // launched.
                            if (!input.Devolucao)
                            {
                                if (recebeAVista.Manual == 0)
                                {
                                    // For cheque types the cheques themselves are posted by
                                    // _LancarCheques, so only the remainder is posted here.
                                    // Example: Valor 500 with ValorCheques 300 posts 200; Valor
                                    // 300 with ValorCheques 300 leaves 0 and no posting is made
                                    // for the entry.
                                    if (recebeAVista.Oid == Oid.Categoria.TipoDocumento.Compromisso.CHEQUE_PRE_DATADO || recebeAVista.Oid == Oid.Categoria.TipoDocumento.PagamentoRecebimento.CHEQUE)
                                    {
                                        if (recebeAVista.Valor >= recebeAVista.ValorCheques)
                                        {
                                            valor = recebeAVista.Valor - recebeAVista.ValorCheques;
                                        }
                                    }
                                }

                                // Cheques are launched at the first non-manual entry that
                                // qualifies, and only when not consolidating; if no such entry
                                // exists, RecebeAVistaCheque is not posted at all.
                                if (!input.Consolidar && recebeAVista.Manual == 0 && !chequesLancados)
                                {
                                    _LancarCheques(input, dbContext);
                                    chequesLancados = true;
                                }
                            }

                            // A negative value is still posted, using the TROCO_DEVEDOR category
                            // as document and the 'Devolução de crédito' history text.
                            if (valor != decimal.Zero)
                            {
                                // The posting is dated and made available on the processing date.
                                // The cheque number carries the entry's document number except on
                                // returns, and the issuer and bank fields stay empty because
                                // cheque detail is posted by _LancarCheques.
                                var lancamentoRecebimentoDocumentoAVista = new LancamentoRecebimentoDocumentoAVista
                                {
                                    NumeroOrdem = input.NumeroOrdem,
                                    OidCaixa = input.OidCaixa,
                                    OidContaContabil = INDETERMINADO,
                                    OidDocumento = valor > decimal.Zero ? recebeAVista.Oid : _ObterOidCategoria(TROCO_DEVEDOR, dbContext),
                                    NumeroDocumentoPagamento = recebeAVista.NumeroDocumento,
                                    Historico = _ObterMensagemHistorico(valor, input.NumeroRecibo),
                                    IntegracaoCentroCusto = "0",
                                    Tpo = input.Tpo,
                                    DataLancamento = input.DataProcessamento,
                                    Moeda = Moeda.REAL,
                                    ValorLancamento = (double)valor,
                                    TipoLancamento = "C",
                                    NomeEmitente = string.Empty,
                                    CpfCnpjEmitente = string.Empty,
                                    NumeroBanco = string.Empty,
                                    NumeroAgencia = string.Empty,
                                    NumeroConta = string.Empty,
                                    CodigoBarraCheque = string.Empty,
                                    NumeroCheque = input.Devolucao ? string.Empty : recebeAVista.NumeroDocumento,
                                    Integrado = false,
                                    DataDisponibilidade = input.DataProcessamento,
                                    Codigo = input.OidCliente,
                                    Filial = input.Filial,
                                    Provisionado = false,
                                    NumeroDocumento = string.Empty,
                                    Atualizado = false,
                                    NumeroOrdemRegistroFilial = string.Empty,
                                    ImpoGer = 0m,
                                    NumeroPedido = INDETERMINADO,
                                    QuantidadeParcelas = recebeAVista.NumeroParcelas,
                                    CodUtil = string.Empty,
                                };

                                dbContext.LancamentosRecebimentosDocumentosAVista.Add(lancamentoRecebimentoDocumentoAVista);
                                // Saved per entry; if a later entry throws, these saves are left
                                // for the rollback in Executar.
                                dbContext.SaveChanges();
                            }

                            // A card transaction is recorded only when the user's branch enables
                            // automatic card closing and the entry's Tipo is a card administrator;
                            // this check does not depend on whether a posting was made above.
                            if (_ObterParametroUtilizaFechamentoAutomaticoCartoes(input.OidUsuario, dbContext) && recebeAVista.Tipo == Oid.Categoria.ADMINISTRADORA_CARTOES)
                            {
                                // Looks for an add-on of the administrator under
                                // ADMINISTRADORA_TEM_INTEGRACAO_MUNDIDE; FirstOrDefault gives null
                                // when none exists.
                                var aditivo = dbContext.Aditivos
                                    .Where(p => p.DadoAdicional.Categoria.NomeInterno == ADMINISTRADORA_TEM_INTEGRACAO_MUNDIDE)
                                    .Where(p => p.Item.Oid == recebeAVista.Oid)
                                    .FirstOrDefault();

                                // The transaction is written only when the administrator has no
                                // such add-on or its text is blank; any non-blank text skips it.
                                if (aditivo == null || string.IsNullOrEmpty(aditivo.ValorTexto) || string.IsNullOrWhiteSpace(aditivo.ValorTexto))
                                {
                                    var cartaoSemTef = _GravarTransacaoCartao(input, recebeAVista, valor, dbContext);

                                    // _GravarTransacaoCartao saves a transaction in every case but
                                    // returns an input card only when one matched, and only
                                    // matched cards are reported in the output.
                                    if (cartaoSemTef != null)
                                    {
                                        var outputCartaoSemTef = new GravarDocumentoRecebidoOutputCartaoSemTef
                                        {
                                            OidAdministradora = cartaoSemTef.OidAdministradora,
                                            NumeroParcelas = cartaoSemTef.NumeroParcelas,
                                            Valor = cartaoSemTef.Valor
                                        };

                                        output.CartaoSemTef.Add(outputCartaoSemTef);
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // Runs once after the loop and sums every RecebeAVista entry, including zero,
            // supporting-document and skipped ones.
            _TratarTrocoDocumentoAVista(input, dbContext);

            // Applies its own filter to all entries, so an entry skipped by the loop above can
            // still produce a financial fact, for example a non-manual one below its cheque total.
            _GravarFatoFinanceiro(input, dbContext);

            return output;
        }

        /// <summary>
        /// Adds one credit posting per cheque in input.RecebeAVistaCheque and saves them together.
        /// Each posting is dated on the cheque's due date for both launch and availability, carries
        /// issuer and bank data, and counts as one installment. A cheque value at or below zero
        /// uses the TROCO_DEVEDOR category instead of the cheque's Tipo.
        /// </summary>
        private static void _LancarCheques(GravarDocumentoRecebidoInput input, DB.EnterpriseDBContext dbContext)
        {
            foreach (var recebeAVistaCheque in input.RecebeAVistaCheque)
            {
                var lancamentoRecebimentoDocumentoAVista = new LancamentoRecebimentoDocumentoAVista
                {
                    NumeroOrdem = input.NumeroOrdem,
                    OidCaixa = input.OidCaixa,
                    OidContaContabil = INDETERMINADO,
                    OidDocumento = recebeAVistaCheque.Valor > decimal.Zero ? recebeAVistaCheque.Tipo : _ObterOidCategoria(TROCO_DEVEDOR, dbContext),
                    NumeroDocumentoPagamento = string.Empty,
                    Historico = _ObterMensagemHistorico(recebeAVistaCheque.Valor, input.NumeroRecibo),
                    IntegracaoCentroCusto = "0",
                    Tpo = input.Tpo,
                    DataLancamento = recebeAVistaCheque.Vencimento,
                    Moeda = Moeda.REAL,
                    ValorLancamento = (double)recebeAVistaCheque.Valor,
                    TipoLancamento = "C",
                    NomeEmitente = recebeAVistaCheque.NomeEmitente,
                    CpfCnpjEmitente = recebeAVistaCheque.CpfCnpjEmitente,
                    NumeroBanco = recebeAVistaCheque.CodigoBanco,
                    NumeroAgencia = recebeAVistaCheque.NumeroAgencia,
                    NumeroConta = recebeAVistaCheque.NumeroConta,
                    CodigoBarraCheque = recebeAVistaCheque.CodigoBarra,
                    NumeroCheque = recebeAVistaCheque.NumeroDocumento,
                    Integrado = false,
                    DataDisponibilidade = recebeAVistaCheque.Vencimento,
                    Codigo = input.OidCliente,
                    Filial = input.Filial,
                    Provisionado = false,
                    NumeroDocumento = string.Empty,
                    Atualizado = false,
                    NumeroOrdemRegistroFilial = string.Empty,
                    ImpoGer = 0m,
                    NumeroPedido = INDETERMINADO,
                    QuantidadeParcelas = 1,
                    CodUtil = string.Empty,
                };

                dbContext.LancamentosRecebimentosDocumentosAVista.Add(lancamentoRecebimentoDocumentoAVista);
            }

            // One save for the whole list; an empty list adds nothing and still reaches this call.
            dbContext.SaveChanges();
        }

        /// <summary>
        /// Builds a card transaction from the entry and the branch, then enriches it with NSU,
        /// authorization and terminal from the first input no-TEF card that matches administrator,
        /// installments and exact value. It saves the transaction and returns that matched card, or
        /// null when none matched.
        /// </summary>
        private static GravarDocumentoRecebidoInputCartaoSemTef _GravarTransacaoCartao(GravarDocumentoRecebidoInput input, GravarDocumentoRecebidoInputRecebeAVista recebeAVista, decimal valor, DB.EnterpriseDBContext dbContext)
        {
            var data = new ObterDataHoraBD().Executar(dbContext);

            // The default establishment is the branch code left-padded with zeros to eight
            // characters, e.g. "152" becomes "00000152"; a longer code is kept as it is.
            var transacaoCartao = new TransacaoCartao
            {
                NumeroOrdem = input.NumeroOrdem,
                Data = input.DataProcessamento,
                NumeroParcelas = recebeAVista.NumeroParcelas,
                ValorTransacao = valor,
                OidAdministradora = recebeAVista.Oid,
                Ativa = 1,
                PercentualComissaoAdministradora = 0,
                Estabelecimento = input.Filial.PadLeft(8, '0'),
                OidPrevisaoPedido = INDETERMINADO,
                RItemPrevCliConf = INDETERMINADO,
                Filial = input.Filial,
                Caixa = input.OidCaixa,
                AtualizadoEm = data,
            };

            // Matching uses exact decimal equality on the value that was posted, so any difference
            // in amount means no match; with several matches only the first is used.
            var cartaoSemTef = input.CartaoSemTef.Where(p => p.OidAdministradora == recebeAVista.Oid)
                                                 .Where(p => p.NumeroParcelas == recebeAVista.NumeroParcelas)
                                                 .Where(p => p.Valor == valor)
                                                 .FirstOrDefault();

            if (cartaoSemTef != null)
            {
                // A blank establishment on the matched card keeps the padded branch code.
                if (!string.IsNullOrEmpty(cartaoSemTef.Estabelecimento) && !string.IsNullOrWhiteSpace(cartaoSemTef.Estabelecimento))
                {
                    transacaoCartao.Estabelecimento = cartaoSemTef.Estabelecimento;
                }

                // Copied as they are from the matched card; without a match they stay unset.
                transacaoCartao.NsuAdministradora = cartaoSemTef.NsuAdministradora;
                transacaoCartao.Autorizacao = cartaoSemTef.Autorizacao;
                transacaoCartao.Terminal = cartaoSemTef.Terminal;
            }

            dbContext.TransacoesCartoes.Add(transacaoCartao);
            dbContext.SaveChanges();

            return cartaoSemTef;
        }

        /// <summary>
        /// Posts a change credit when checkout change is enabled for the user's branch and the
        /// received total exceeds TotalReceber; returns never produce a change posting.
        /// </summary>
        private static void _TratarTrocoDocumentoAVista(GravarDocumentoRecebidoInput input, DB.EnterpriseDBContext dbContext)
        {
            if (!input.Devolucao)
            {
                // Either setting enables change; the || reads the cash setting only when the
                // cheque setting is off, and neither read is cached.
                var utilizaTrocoCheckout = _ObterParametroTrocoChequeCheckout(input.OidUsuario, dbContext) || _ObterParametroTrocoDinheiroCheckout(input.OidUsuario, dbContext);

                if (utilizaTrocoCheckout)
                {
                    // Sums all entries, including supporting documents and those skipped by the
                    // posting loop.
                    var valor = input.RecebeAVista.Sum(p => p.Valor);

                    if (valor > input.TotalReceber)
                    {
                        // Computed as due minus received, so the change is negative: 120 received
                        // against 100 due gives -20, which selects the 'Devolução de crédito'
                        // history and is posted as a negative credit under TROCO_DEVEDOR.
                        var valorTroco = input.TotalReceber - valor;

                        var lancamentoRecebimentoDocumentoAVista = new LancamentoRecebimentoDocumentoAVista
                        {
                            NumeroOrdem = input.NumeroOrdem,
                            OidCaixa = input.OidCaixa,
                            OidContaContabil = INDETERMINADO,
                            OidDocumento = _ObterOidCategoria(TROCO_DEVEDOR, dbContext),
                            NumeroDocumentoPagamento = string.Empty,
                            Historico = _ObterMensagemHistorico(valorTroco, input.NumeroRecibo),
                            IntegracaoCentroCusto = "0",
                            Tpo = input.Tpo,
                            DataLancamento = input.DataProcessamento,
                            Moeda = Moeda.REAL,
                            ValorLancamento = (double)valorTroco,
                            TipoLancamento = "C",
                            Integrado = false,
                            DataDisponibilidade = input.DataProcessamento,
                            Codigo = input.OidCliente,
                            Filial = input.Filial,
                            Provisionado = false,
                            NumeroDocumento = string.Empty,
                            Atualizado = false,
                            NumeroOrdemRegistroFilial = string.Empty,
                            ImpoGer = 0m,
                            NumeroPedido = INDETERMINADO,
                            QuantidadeParcelas = 1,
                            CodUtil = string.Empty,
                        };

                        dbContext.LancamentosRecebimentosDocumentosAVista.Add(lancamentoRecebimentoDocumentoAVista);
                        dbContext.SaveChanges();
                    }
                }
            }
        }

        /// <summary>
        /// Writes one FatoFinanceiro and one Utilizacao linking it to the branch for each non-zero,
        /// non-supporting-document entry, saving after each pair; nothing is written when no
        /// financial act is given.
        /// </summary>
        private void _GravarFatoFinanceiro(GravarDocumentoRecebidoInput input, DB.EnterpriseDBContext dbContext)
        {
            // An act Oid at or below INDETERMINADO means there is no act to attach facts to.
            if (input.OidAtoFinanceiro <= INDETERMINADO)
            {
                return;
            }

            // The treasury history, the DocumentoAux check and the timestamp are read once and
            // shared by all facts written below.
            var oidHistoricoTesouraria = _ObterOidHistoricoTesouraria(input.Tpo, dbContext);

            var existeDocumentoAux = new VerificarExisteDocumentoAux().Executar(dbContext).Resultado;

            var data = new ObterDataHoraBD().Executar(dbContext);

            foreach (var recebeAVista in input.RecebeAVista)
            {
                // Unlike the posting loop, Manual, Devolucao and the cheque split do not filter
                // here, and Valor is used whole.
                if (recebeAVista.Valor == decimal.Zero || recebeAVista.Tipo == _ObterOidCategoria(DOCUMENTO_APOIO, dbContext))
                {
                    continue;
                }

                // Card administrators, and items flagged to consider the local bearer, take the
                // bearer registered for the branch and item; others take the administrative cash
                // account of the user and branch. Each lookup goes through a memoized delegate
                // whose tuple includes the context.
                var fontePagadoraOid = recebeAVista.Tipo == Oid.Categoria.ADMINISTRADORA_CARTOES || _ConsiderarLocalPortadorMemoize((recebeAVista.Oid, dbContext))
                    ? _ObterLocalPortadorMemoize((input.OidFilial, recebeAVista.Oid, dbContext))
                    : _ObterOidContaAdministrativaMemoize((input.OidUsuario, input.OidFilial, dbContext));

                // TipoOid is the item's own Oid when DocumentoAux exists or the item is a receipt,
                // and its Tipo otherwise. Sinal is set to positive and Situacao to confirmed for
                // every fact, whatever the sign of Valor.
                var fatoFinanceiro = new FatoFinanceiro
                {
                    Oid = new GerarOid().Executar<FatoFinanceiro>(dbContext),
                    EscopoOid = INDETERMINADO,
                    CriadoPorOid = input.OidUsuario,
                    AtualizadoPorOid = input.OidUsuario,
                    Codigo = recebeAVista.NumeroDocumento,
                    CriadoEm = data,
                    AtualizadoEm = data,
                    Observacao = string.Empty,
                    Nome = string.Empty,
                    HistoricoOid = oidHistoricoTesouraria,
                    TpoOid = input.OidTpo,
                    MoedaOid = input.OidMoeda,
                    TipoOid = existeDocumentoAux || recebeAVista.Oid == Tipo.RECIBO ? recebeAVista.Oid : recebeAVista.Tipo,
                    FontePagadoraOid = fontePagadoraOid,
                    AtoFinanceiroOid = input.OidAtoFinanceiro,
                    FatoFinanceiroOid = INDETERMINADO,
                    Valor = recebeAVista.Valor,
                    StatusEmissao = StatusDeEmissaoDocOrigem.EmitidoManualmente,
                    Disponibilidade = input.DataProcessamento,
                    Sinal = Sinal.Positivo,
                    Historico = recebeAVista.Historico,
                    Data = input.DataProcessamento,
                    Transferencia = 0,
                    Situacao = SituacaoFatoFinanceiro.Confirmado,
                    FilialAlternativaOid = input.OidFilial,
                    IdFonteReceita = input.IdFonteReceita
                };

                fatoFinanceiro.PreservarCamposDeAuditoriaPreenchidos();

                dbContext.FatosFinanceiros.Add(fatoFinanceiro);

                // The Utilizacao points at the Oid that GerarOid gave the fact up front, so the
                // link is set before anything is saved.
                var utilizacao = new Utilizacao
                {
                    Oid = new GerarOid().Executar<Utilizacao>(dbContext),
                    ItemOid = fatoFinanceiro.Oid,
                    UtilizadoOid = input.OidFilial,
                    UnidadeOid = INDETERMINADO
                };

                dbContext.Utilizacoes.Add(utilizacao);

                // Saving inside the loop persists each pair before the next Oids are generated.
                dbContext.SaveChanges();
            }
        }

        /// <summary>
        /// Picks the prefix by sign: 50 with receipt 123 gives 'Baixa Rec. Proprio: Recibo No:
        /// 123', while zero or a negative value gives 'Devolução de crédito: Recibo No: 123'.
        /// </summary>
        private static string _ObterMensagemHistorico(decimal valor, string numeroRecibo)
        {
            var mensagem = valor > decimal.Zero ? "Baixa Rec. Proprio: " : "Devolução de crédito: ";

            mensagem += $"Recibo No: {numeroRecibo}";

            return mensagem;
        }

        /// <summary>
        /// Takes the user data from a per-context cache keyed by user Oid. The first call for a
        /// user runs ObterDadosUsuario, and the stored ResultadoOperacao, whatever its status, is
        /// reused for later calls on the same context.
        /// </summary>
        private static ObterDadosUsuarioOutput _ObterDadosUsuario(int oidUsuario, DB.EnterpriseDBContext dbContext)
        {
            var result = _dadosUsuarioPorContexto.GetOrCreateValue(dbContext).GetOrAdd(oidUsuario, _ => new ObterDadosUsuario().Executar(oidUsuario, dbContext));

            return result.Resultado;
        }

        /// <summary>
        /// ConditionalWeakTable does not keep the context alive, so each context's dictionary goes
        /// with it and cached data is never shared across contexts. GetOrAdd on the
        /// ConcurrentDictionary may run its factory more than once when calls race.
        /// </summary>
        private static readonly ConditionalWeakTable<DB.EnterpriseDBContext, ConcurrentDictionary<int, ResultadoOperacao<ObterDadosUsuarioOutput>>> _dadosUsuarioPorContexto = new ConditionalWeakTable<DB.EnterpriseDBContext, ConcurrentDictionary<int, ResultadoOperacao<ObterDadosUsuarioOutput>>>();

        /// <summary>
        /// Asks ObterVersaoSistema for the branch's system version, which decides the lookup order
        /// in _ObterOidContaAdministrativa.
        /// </summary>
        private static VersaoSistema _ObterVersaoSistema(int oidFilial, DB.EnterpriseDBContext dbContext)
        {
            var input = new ObterVersaoSistemaInput
            {
                OidFilial = oidFilial,
            };

            var output = new ObterVersaoSistema().Executar(input, dbContext).Resultado;

            return output.VersaoSistema;
        }

        /// <summary>
        /// Reads the TPO's HISTORICO_TESOURARIA integration value and parses it as an integer Oid;
        /// a missing output, a null value or non-integer text gives INDETERMINADO.
        /// </summary>
        private static int _ObterOidHistoricoTesouraria(string tpo, DB.EnterpriseDBContext dbContext)
        {
            var input = new ObterValorIntegracaoTpOInput
            {
                TPO = tpo,
                OidTpoIntegracao = Oid.TpoIntegracao.HISTORICO_TESOURARIA
            };

            var output = new ObterValorIntegracaoTpO().Executar(input, dbContext, true).Resultado;

            var valor = output?.Valor;

            if (valor != null && int.TryParse(valor, out var oid))
            {
                return oid;
            }

            return INDETERMINADO;
        }

        /// <summary>
        /// True only when the branch parameter holds "S" in any letter case, e.g. "s"; a missing
        /// value or any other text gives false.
        /// </summary>
        private static bool _ObterParametroUtilizaFechamentoAutomaticoCartoes(int oidUsuario, DB.EnterpriseDBContext dbContext)
        {
            var dadosUsuario = _ObterDadosUsuario(oidUsuario, dbContext);

            // The branch comes from the user's data, not from input.OidFilial, and keys the
            // per-context dictionary, so users of the same branch share one parameter lookup
            // within a context.
            var result = _parametroUtilizaFechamentoAutomaticoCartoesPorContexto.GetOrCreateValue(dbContext).GetOrAdd(dadosUsuario.OidFilial, _ => _ObterParametroUtilizaFechamentoAutomaticoCartoesMemoize((dadosUsuario.OidFilial, dbContext)));

            var output = result.Resultado;
            var valor = output?.Valor;

            if (valor != null && string.Compare(valor, "S", ignoreCase: true) == 0)
            {
                return true;
            }

            return false;
        }

        private static readonly ConditionalWeakTable<DB.EnterpriseDBContext, ConcurrentDictionary<int, ResultadoOperacao<ObterParametroOutput>>> _parametroUtilizaFechamentoAutomaticoCartoesPorContexto = new ConditionalWeakTable<DB.EnterpriseDBContext, ConcurrentDictionary<int, ResultadoOperacao<ObterParametroOutput>>>();

        /// <summary>
        /// Static factory for the cache above; the tuple carries the context so the lookup runs on
        /// the caller's context.
        /// </summary>
        private static readonly Func<(int oidFilial, DB.EnterpriseDBContext dbContext), ResultadoOperacao<ObterParametroOutput>> _ObterParametroUtilizaFechamentoAutomaticoCartoesMemoize
            = input =>
            {
                var request = new ObterParametroInput
                {
                    NomeInterno = Enterprise.Utils.Parametros.NucleoComercial.Filial.UTILIZA_FECHAMENTO_CAIXA_AUTOMATICO_CARTOES,
                    OidItem = input.oidFilial
                };

                return new ObterParametros().Executar(request, input.dbContext, true);
            };

        /// <summary>
        /// Same "S" test as above, for TROCO_CHEQUE_CHECKOUT on the user's branch, read on every
        /// call.
        /// </summary>
        private static bool _ObterParametroTrocoChequeCheckout(int oidUsuario, DB.EnterpriseDBContext dbContext)
        {
            var dadosUsuario = _ObterDadosUsuario(oidUsuario, dbContext);

            var input = new ObterParametroInput
            {
                NomeInterno = "TROCO_CHEQUE_CHECKOUT",
                OidItem = dadosUsuario.OidFilial
            };

            var output = new ObterParametros().Executar(input, dbContext, true).Resultado;

            var valor = output?.Valor;

            if (valor != null && string.Compare(valor, "S", ignoreCase: true) == 0)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Same "S" test, for TROCO_DINHEIRO_CHECKOUT on the user's branch, read on every call.
        /// </summary>
        private static bool _ObterParametroTrocoDinheiroCheckout(int oidUsuario, DB.EnterpriseDBContext dbContext)
        {
            var dadosUsuario = _ObterDadosUsuario(oidUsuario, dbContext);

            var input = new ObterParametroInput
            {
                NomeInterno = "TROCO_DINHEIRO_CHECKOUT",
                OidItem = dadosUsuario.OidFilial
            };

            var output = new ObterParametros().Executar(input, dbContext, true).Resultado;

            var valor = output?.Valor;

            if (valor != null && string.Compare(valor, "S", ignoreCase: true) == 0)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Reads the branch's CAIXA_ADM_RECEBIMENTO parameter as an integer Oid, returning 0 when
        /// it is missing or not an integer.
        /// </summary>
        public static int _ObterParametroCaixaAdministrativoRecebimento(int oidFilial, DB.EnterpriseDBContext dbContext)
        {
            var input = new ObterParametroInput
            {
                NomeInterno = Enterprise.Utils.Parametros.NucleoComercial.Filial.CAIXA_ADM_RECEBIMENTO,
                OidItem = oidFilial
            };

            var output = new ObterParametros().Executar(input, dbContext, true).Resultado;

            var valor = output?.Valor;

            if (valor != null && int.TryParse(valor, out var oid))
            {
                return oid;
            }

            return 0;
        }

        /// <summary>
        /// Same parsing for CAIXA_ADMINISTRATIVO_RECEBIMENTOS_USUARIO, with the user Oid as the
        /// item instead of the branch.
        /// </summary>
        public static int _ObterParametroCaixaAdministrativoRecebimentoUsuario(int oidUsuario, DB.EnterpriseDBContext dbContext)
        {
            var input = new ObterParametroInput
            {
                NomeInterno = Enterprise.Utils.Parametros.NucleoComercial.Usuario.CAIXA_ADMINISTRATIVO_RECEBIMENTOS_USUARIO,
                OidItem = oidUsuario
            };

            var output = new ObterParametros().Executar(input, dbContext, true).Resultado;

            var valor = output?.Valor;

            if (valor != null && int.TryParse(valor, out var oid))
            {
                return oid;
            }

            return 0;
        }

        /// <summary>
        /// Resolves the administrative cash account through a fallback chain ordered by version.
        /// For ELETRO the user parameter comes before the branch one; otherwise the branch
        /// parameter comes first, then the user parameter, then the user's numeric add-on of the
        /// same name. At each stage a result at or below INDETERMINADO moves on to the next source.
        /// </summary>
        private static int _ObterOidContaAdministrativa(int oidUsuario, int oidFilial, DB.EnterpriseDBContext dbContext)
        {
            int oid;

            var versaoSistema = _ObterVersaoSistema(oidFilial, dbContext);

            if (versaoSistema == VersaoSistema.ELETRO)
            {
                oid = _ObterParametroCaixaAdministrativoRecebimentoUsuario(oidUsuario, dbContext);

                if (oid <= INDETERMINADO)
                {
                    oid = _ObterParametroCaixaAdministrativoRecebimento(oidFilial, dbContext);
                }
            }
            else
            {
                oid = _ObterParametroCaixaAdministrativoRecebimento(oidFilial, dbContext);

                if (oid <= INDETERMINADO)
                {
                    oid = _ObterParametroCaixaAdministrativoRecebimentoUsuario(oidUsuario, dbContext);
                }

                if (oid <= INDETERMINADO)
                {
                    // No matching row or a null ValorNumerico falls back to INDETERMINADO before
                    // the cast to int.
                    oid = (int)(dbContext.Aditivos.Where(p => p.DadoAdicional.Categoria.NomeInterno == Enterprise.Utils.Parametros.NucleoComercial.Usuario.CAIXA_ADMINISTRATIVO_RECEBIMENTOS_USUARIO)
                                                  .Where(p => p.Item.Oid == oidUsuario)
                                                  .Select(p => p.ValorNumerico)
                                                  .FirstOrDefault() ?? INDETERMINADO);
                }
            }

            return oid;
        }

        /// <summary>
        /// Instance delegate wrapping _ObterOidContaAdministrativa in MemoizeOneArgument; the whole
        /// tuple, context included, is its single argument.
        /// </summary>
        private readonly Func<(int oidUsuario, int oidFilial, DB.EnterpriseDBContext dbContext), int> _ObterOidContaAdministrativaMemoize
            = new MemoizeOneArgument<(int oidUsuario, int oidFilial, DB.EnterpriseDBContext dbContext), int>(input => _ObterOidContaAdministrativa(input.oidUsuario, input.oidFilial, input.dbContext)).Memoize();

        /// <summary>
        /// Returns the person registered in AditivosFaixas as LOCAL_PORTADOR for the branch and
        /// item, or 0 when no row exists, since FirstOrDefault on an int yields its default.
        /// </summary>
        private static int _ObterLocalPortador(int filialOid, int itemOid, DB.EnterpriseDBContext dbContext)
        {
            var fontePagadoraOid = dbContext.AditivosFaixas
                .Where(p => p.OidFilial == filialOid)
                .Where(p => p.OidItem == itemOid)
                .Where(p => p.OidTipo == Oid.Categoria.LOCAL_PORTADOR)
                .Select(p => p.OidPessoa)
                .FirstOrDefault();

            return fontePagadoraOid;
        }

        /// <summary>
        /// Wrapped like the account delegate, with branch, item and context as its argument.
        /// </summary>
        private readonly Func<(int filialOid, int itemOid, DB.EnterpriseDBContext dbContext), int> _ObterLocalPortadorMemoize
            = new MemoizeOneArgument<(int filialOid, int itemOid, DB.EnterpriseDBContext dbContext), int>(input => _ObterLocalPortador(input.filialOid, input.itemOid, input.dbContext)).Memoize();

        /// <summary>
        /// True when the item has a CONSIDERAR_LOCAL_PORTADOR_ADMINSTRADORA_MUNDIDE add-on whose
        /// text equals "S". The comparison runs in the query, not through the case-insensitive
        /// compare used by the parameter readers.
        /// </summary>
        private static bool _ConsiderarLocalPortador(int itemOid, DB.EnterpriseDBContext dbContext)
        {
            var utilizaLocalPortador = dbContext.Aditivos
                .Where(p => p.DadoAdicional.Categoria.NomeInterno == CONSIDERAR_LOCAL_PORTADOR_ADMINSTRADORA_MUNDIDE)
                .Where(p => p.Item.Oid == itemOid)
                .Where(p => p.ValorTexto == "S")
                .Any();

            return utilizaLocalPortador;
        }

        /// <summary>
        /// Wrapped like the two delegates above, with item and context as its argument.
        /// </summary>
        private readonly Func<(int itemOid, DB.EnterpriseDBContext dbContext), bool> _ConsiderarLocalPortadorMemoize
            = new MemoizeOneArgument<(int itemOid, DB.EnterpriseDBContext dbContext), bool>(input => _ConsiderarLocalPortador(input.itemOid, input.dbContext)).Memoize();
    }
}
