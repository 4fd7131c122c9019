/*
 * Settles a receivable from a PIX installment payment and records the outcome. Executar opens a
 * transaction on the given context and runs ProcessarBaixas. That method loads the order's
 * installment forecast, the user with their authorized branches and the linked receivable. It
 * checks the PIX amount against the open balance and, only if it matches, runs BaixarContaReceber.
 * It then updates the PIX charge status and writes an order history entry. Lookups are delegate
 * fields built with Memoize and take the caller's dbContext, so every step runs against the same
 * transaction.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.Json;
using Enterprise.DB;
using Enterprise.DB.TransactionContext;
using Enterprise.Models;
using Enterprise.UseCases.Filial;
using Enterprise.UseCases.HistoricoPedido;
using Enterprise.UseCases.Parametro;
using Enterprise.UseCases.PixAPrazo.Contratos;
using Enterprise.UseCases.Tesouraria.Contratos;
using Enterprise.UseCases.Tesouraria.Receber;
using Enterprise.UseCases.Usuario;
using Enterprise.Utils;
using static Enterprise.Utils.Parametros.NucleoComum;
using Enterprise.Web;
using Microsoft.EntityFrameworkCore;
using static System.String;

namespace Enterprise.UseCases.PixAPrazo
{
    /// <summary>
    /// Turns one confirmed PIX transaction into a receivable settlement, plus status and history
    /// records whether or not the settlement happens.
    /// </summary>
    public class RealizarBaixaDeContaAReceber
    {
        #region Funções

        /// <summary>
        /// Finds a PIX installment charge by its integration id, returning null when none matches.
        /// </summary>
        private readonly Func<string, EnterpriseDBContext, CobrancaPixAPrazo> _ObterInformacaoCobranca =
            new Memoize<string, EnterpriseDBContext, CobrancaPixAPrazo>(
                (idIntegracao, dbContext) =>
                {
                    var cobranca = dbContext.CobrancasPixAPrazo
                        .Where(c => c.IDIntegracao == idIntegracao)
                        .FirstOrDefault();

                    return cobranca;
                }).@_();

        /// <summary>
        /// Reads the installment forecast matching both the installment item and the order number,
        /// untracked, or null when absent.
        /// </summary>
        private readonly Func<int, int, EnterpriseDBContext, PrevisaoPedido> _ObterInformacaoPedido =
            new Memoize<int, int, EnterpriseDBContext, PrevisaoPedido>(
                (idParcela, numeroPedido, dbContext) =>
                {
                    var pedido = dbContext.PrevisoesPedidos
                        .AsNoTracking()
                        .Where(p => p.Item == idParcela && p.NumeroPedido == numeroPedido)
                        .FirstOrDefault();

                    return pedido;
                }).@_();

        /// <summary>
        /// Reads the branch parameter that holds the API base URL; a null or empty value is
        /// returned as null so callers can test a single case.
        /// </summary>
        private readonly Func<int, EnterpriseDBContext, string> _ObterUrlApiEnterprise =
            new Memoize<int, EnterpriseDBContext, string>(
                (oidFilial, dbContext) => new ObterParametros().Executar(
                    new ObterParametroInput
                    {
                        NomeInterno = Enterprise.Utils.Parametros.NucleoComum.Filial.WEBSERVICE_URL_API_ENTERPRISE,
                        OidItem = oidFilial
                    },
                    dbContext,
                    true
                )
                .RBang()
                .Valor is { } valorParametro
                    ? valorParametro.Pipe(v => v.IsNotNullOrEmpty() ? v : null)
                    : null
            ).@_();

        /// <summary>
        /// Builds the logged-in user from the user data service and adds the branches that user is
        /// authorized for.
        /// </summary>
        private readonly Func<int, EnterpriseDBContext, IObterDadosUsuario, UsuarioLogado> _ObterDadosUsuarioComFiliais =
            new Memoize<int, EnterpriseDBContext, IObterDadosUsuario, UsuarioLogado>(
                (oidUsuario, dbContext, obterDadosUsuario) =>
                {
                    var dadosUsuario = obterDadosUsuario
                        .Executar(oidUsuario, dbContext)
                        .RBang();

                    var filiais = new ListarFiliaisAutorizadasPorUsuario()
                        .Executar(oidUsuario, dbContext, 0)
                        .Resultado;

                    return new UsuarioLogado
                    {
                        OidUsuario = dadosUsuario.OidUsuario,
                        OidFilial = dadosUsuario.OidFilial,
                        OidEmpresa = dadosUsuario.OidEmpresa,
                        Nome = dadosUsuario.Nome,
                        FiliaisAutorizadas = filiais.Filiais,
                    };
                }
            ).@_();

        /// <summary>
        /// Reads the receivable by Oid without change tracking; null when no row matches.
        /// </summary>
        private readonly Func<int, EnterpriseDBContext, ContaAReceber> _ObterDadosContaAReceber =
        new Memoize<int, EnterpriseDBContext, ContaAReceber>(
                (oidContaAReceber, dbContext) =>
                {
                    var conta = dbContext.ContasAReceber
                        .AsNoTracking()
                        .Where(c => c.Oid == oidContaAReceber)
                        .FirstOrDefault();

                    return conta;
                }).@_();

        #endregion

        #region Métodos principais

        /// <summary>
        /// Entry point: the transaction begins here and covers the settlement, the PIX status
        /// update and the order history, so they are committed or rolled back together.
        /// </summary>
        public ResultadoOperacao<BaixaContaAReceberOutput> Executar(
        CobrancaPixAPrazo cobranca,
            int oidUsuario,
            string payloadWebhook,
            PixTransacao transacaoPix,
            Type origem,
            EnterpriseDBContext dbContext,
            ITransactionContext transactionContext,
            IObterDadosUsuario obterDadosUsuario)
        {
            try
            {
                transactionContext.BeginTransaction(dbContext);

                var resultado = ProcessarBaixas(
                    cobranca, oidUsuario, payloadWebhook, transacaoPix,
                    origem, dbContext, transactionContext, obterDadosUsuario);

                // A value mismatch is returned as an ERRO result, not thrown, so the commit still
                // runs and the failure status and history are saved.
                transactionContext.Commit();

                return resultado;
            }
            catch (Exception ex)
            {
                // Any exception undoes all writes made so far and is turned into an error result
                // instead of reaching the caller.
                transactionContext.Rollback();
                return ObterResultadoOperacaoParaExcecao<BaixaContaAReceberOutput>.Obter(ex);
            }
        }

        private ResultadoOperacao<BaixaContaAReceberOutput> ProcessarBaixas(
            CobrancaPixAPrazo cobranca,
            int oidUsuario,
            string payloadWebhook,
            PixTransacao transacaoPix,
            Type origem,
            EnterpriseDBContext dbContext,
            ITransactionContext transactionContext,
            IObterDadosUsuario obterDadosUsuario)
        {
            // The forecast links the charge to the receivable: its DocOrigem is the receivable's
            // Oid, with 0 used when it is null.
            var previsao = _ObterInformacaoPedido(cobranca.IDParcela, cobranca.NumeroPedido, dbContext);
            var usuario = _ObterDadosUsuarioComFiliais(oidUsuario, dbContext, obterDadosUsuario);
            var contaAReceber = _ObterDadosContaAReceber(previsao.DocOrigem.GetValueOrDefault(), dbContext);

            var resultadoOperacaoBaixarContaReceber = new ResultadoOperacao<BaixaContaAReceberOutput>
            {
                Resultado = null,
                Status = StatusOperacao.SUCESSO,
                Erro = null
            };

            // Two checks must both pass at 2 decimals before settling. The first compares the
            // forecast minus accumulated credit with the PIX value, and the second compares the
            // forecast with the PIX value plus credit. They can disagree on values with more
            // decimals: forecast 10.006, credit 0.002 and PIX 10.00 pass the first (10.004 rounds
            // to 10.00) but fail the second (10.01 against 10.00). The PIX value is parsed with
            // invariant culture, so it must use a dot as decimal separator.
            var resultadoOperacaoAlterarCobranca = 
                !SaoIguaisAposArredondamento(previsao.ValorPrevisto - contaAReceber.CreditoAcumulado.GetValueOrDefault(), decimal.Parse(transacaoPix.Valor, CultureInfo.InvariantCulture), 2)
                ? new ResultadoOperacao<BaixaContaAReceberOutput>()
                {
                    Resultado = null,
                    Status = StatusOperacao.ERRO,
                    Erro = new ErroSistema()
                    {
                        CodigoErro = "E000A",
                        Mensagem = $"O valor da transação PIX ({transacaoPix.Valor}) " +
                                    $"não corresponde ao valor em aberto do título " +
                                    $"({previsao.ValorPrevisto - contaAReceber.CreditoAcumulado.GetValueOrDefault()})."
                    }
                }
                : !SaoIguaisAposArredondamento(previsao.ValorPrevisto, decimal.Parse(transacaoPix.Valor, CultureInfo.InvariantCulture) + contaAReceber.CreditoAcumulado.GetValueOrDefault(), 2)
                ? new ResultadoOperacao<BaixaContaAReceberOutput>()
                {
                    Resultado = null,
                    Status = StatusOperacao.ERRO,
                    Erro = new ErroSistema()
                    {
                        CodigoErro = "E000A",
                        Mensagem = $"O valor da transação PIX ({transacaoPix.Valor}) " +
                                    $"não corresponde ao valor previsto na parcela ({previsao.ValorPrevisto})."
                    }
                }
                : new BaixarContaReceber()
                    .Executar(
                        _ObterDadosContaABaixar(transacaoPix, usuario, previsao, dbContext),
                        dbContext, transactionContext
                    );

            // Derives the success flag, status code, observation and response text from whichever
            // result was chosen above, error or settlement.
            var (baixouContaReceber, statusBaixa, observacao, retornoRequisicao) = _ObterDadosAtualizacaoCobrancaPix(resultadoOperacaoAlterarCobranca, usuario, dbContext);

            // Records the new status on the PIX charge identified by the transaction's Txid, in
            // the same transaction.
            new AtualizarPixAPrazoeHistorico().Executar(
                transacaoPix.Txid,
                new AtualizarPixAPrazoeHistoricoInput
                {
                    Status = statusBaixa,
                    Observacao = observacao,
                    RetornoRequisicao = retornoRequisicao,
                    PayloadWebhook = JsonSerializer.Serialize(transacaoPix),
                },
                usuario,
                dbContext,
                transactionContext
            );

            // The settlement result, or the mismatch error, becomes the value returned to
            // Executar.
            resultadoOperacaoBaixarContaReceber.Status = resultadoOperacaoAlterarCobranca.Status;
            resultadoOperacaoBaixarContaReceber.Erro = resultadoOperacaoAlterarCobranca.Erro;
            resultadoOperacaoBaixarContaReceber.Resultado = resultadoOperacaoAlterarCobranca.Resultado;

            // The order history entry is written for both success and failure, with wording chosen
            // by baixouContaReceber.
            new GerarHistoricoPedido().Executar(
                new GerarHistoricoPedidoInput
                {
                    NumeroPedido = cobranca.NumeroPedido,
                    Historico = _ObterObservacaoHistoricoPedido(
                        transacaoPix.Valor,
                        baixouContaReceber,
                        origem,
                        contaAReceber,
                        usuario,
                        dbContext),
                    OidUsuario = usuario.OidUsuario.GetValueOrDefault(),
                    DbContext = dbContext,
                });

            return resultadoOperacaoBaixarContaReceber;
        }

        #endregion

        #region Métodos auxiliares

        /// <summary>
        /// Builds the settlement request: one receivable, one cash document, and the payment date
        /// from the PIX timestamp, with RoundtripKind keeping any UTC or offset marker.
        /// </summary>
        private BaixaInput _ObterDadosContaABaixar(
            PixTransacao cobrancaPix, UsuarioLogado usuario, PrevisaoPedido previsaoPedido, EnterpriseDBContext dbContext)
            => new()
            {
                DataPagamento = DateTime.Parse(cobrancaPix.Horario!, null, DateTimeStyles.RoundtripKind),
                Tipo = ClassesMasterEn.ContaAReceber,
                Usuario = usuario,
                Contas = _CriarConta(cobrancaPix, previsaoPedido),
                DocumentosFatoFinanceiro = _CriarDocumentoFatoFinanceiro(cobrancaPix, previsaoPedido, dbContext),
                Observacao = "ApiEnterprise",
                Origem = OrigemBaixa.PixAPrazo

            };

        private IList<ContasBaixaInput> _CriarConta(
            PixTransacao dadosOperacaoPix, PrevisaoPedido previsaoPedido)
            => new List<ContasBaixaInput>()
            {
                new ContasBaixaInput
                {
                    // Settles the receivable the forecast points to, for the full PIX amount.
                    ContaOid = previsaoPedido.DocOrigem.GetValueOrDefault(),
                    Valor = decimal.Parse(dadosOperacaoPix.Valor.ToString(CultureInfo.InvariantCulture), CultureInfo.InvariantCulture)
                }
            };

        private IList<DocumentoFatoFinanceiroBaixaInput> _CriarDocumentoFatoFinanceiro(
            PixTransacao cobrancaPix, PrevisaoPedido previsaoPedido, EnterpriseDBContext dbContext)
            => new List<DocumentoFatoFinanceiroBaixaInput>()
            {
                new DocumentoFatoFinanceiroBaixaInput
                {
                    // The cash account comes from the forecast's ContaPorta, and the TPO Oid is
                    // resolved from the forecast's hierarchy number.
                    ContaCaixaOid = previsaoPedido.ContaPorta,
                    TipoDocumentoOid = 39615,
                    Valor = decimal.Parse(cobrancaPix.Valor.ToString(CultureInfo.InvariantCulture), CultureInfo.InvariantCulture),
                    ContaReceberOid = previsaoPedido.OidContaPag.GetValueOrDefault(),
                    TpoOid = _ObterOidTpo(previsaoPedido.Tpo, dbContext),
                    Data = DateTime.Parse(cobrancaPix.Horario!)
                }
            };

        /// <summary>
        /// Composes the order history text from the due date, the amount in Brazilian currency
        /// format, the application version and a URL that depends on the origin of the call.
        /// </summary>
        private string _ObterObservacaoHistoricoPedido(
            string valorTransacao, bool baixouContaReceber, Type origem, ContaAReceber contaAReceber, UsuarioLogado usuario, EnterpriseDBContext dbContext)
        {
            var versao = Utils.ObterVersao.@_();

            var urlBase = _ObterUrlApiEnterprise(usuario.OidFilial.GetValueOrDefault(), dbContext);

            var valor = decimal.Parse(valorTransacao, CultureInfo.InvariantCulture);

            // Formats with the pt-BR culture, so 1234.5 becomes "R$ 1.234,50".
            var valorFormatado = valor.ToString("C", new CultureInfo("pt-BR"));

            // Leaves the due date empty when the receivable or its due date is null.
            var vencimentoFormatado = contaAReceber?.Vencimento?.ToString("dd/MM/yyyy")
                ?? string.Empty;

            // Webhook-originated calls get the PIX webhook path appended to the base URL. When the
            // base URL is null this still yields just the path. Other origins get the base URL, or
            // an empty string.
            string FormatarPalavraPixBaseadaNaOrigem()
            {
                if (origem == typeof(ProcessarBaixaWebhook))
                    return urlBase + "/api/cobrancapixaprazo/pix";
                return urlBase ?? "";
            }

            // Failure and success texts differ only in their opening phrase.
            if (!baixouContaReceber)
                return $"Não foi possível registrar a Baixa do PIX: Vencimento: {vencimentoFormatado}, Valor: {valorFormatado} - Versão: {versao} - {FormatarPalavraPixBaseadaNaOrigem()}";

            return $"Baixa de PIX a prazo registrada: Vencimento: {vencimentoFormatado}, Valor: {valorFormatado} - Versão: {versao} - {FormatarPalavraPixBaseadaNaOrigem()}";
        }

        /// <summary>
        /// Maps a settlement result to the values stored on the PIX charge: a SUCCESS or FAILURE
        /// status code, an observation naming the settlement endpoint, and the result text on
        /// success or the error message on failure.
        /// </summary>
        private (bool baixouContaReceber, string statusBaixa, string observacao, string retornoRequisicao) _ObterDadosAtualizacaoCobrancaPix(
            ResultadoOperacao<BaixaContaAReceberOutput> resultadoOperacaoBaixarContaReceber, UsuarioLogado usuario, EnterpriseDBContext dbContext)
        {
            var urlBase = _ObterUrlApiEnterprise(usuario.OidFilial.GetValueOrDefault(), dbContext);

            bool statusSucesso = resultadoOperacaoBaixarContaReceber.Status == StatusOperacao.SUCESSO;

            var (status, observacao, retornoRequisicao) = (
                statusSucesso ? "BAIXA_CONTAARECEBER_PIX_SUCESSO" : "BAIXA_CONTAARECEBER_PIX_FALHA",
                statusSucesso
                    ? $"Baixa realizada com sucesso. URL: {urlBase}/api/contasareceber/baixar"
                    : $"Não foi possível baixar o documento. URL: {urlBase}/api/contasareceber/baixar",
                statusSucesso
                    ? resultadoOperacaoBaixarContaReceber.Resultado!.ToString()
                    : resultadoOperacaoBaixarContaReceber.Erro?.Mensagem
            );

            return (statusSucesso, status, observacao, retornoRequisicao);
        }

        /// <summary>
        /// Resolves a TPO hierarchy number to its Oid, returning 0 for a blank number and also 0
        /// when no TPO matches.
        /// </summary>
        private int _ObterOidTpo(string tpo, EnterpriseDBContext dbContext)
        {
            if (IsNullOrWhiteSpace(tpo))
                return 0;

            var OidTpo = dbContext.TPOs
                .AsNoTracking()
                .Where(x => x.HierarquiaNumero == tpo)
                .Select(x => x.Oid)
                .Distinct()
                .FirstOrDefault();

            return OidTpo;
        }

        /// <summary>
        /// Compares two amounts after rounding both, with midpoints rounded away from zero: 2.345
        /// becomes 2.35, where banker's rounding would give 2.34.
        /// </summary>
        private static bool SaoIguaisAposArredondamento(decimal a, decimal b, int decimals)
        {
            a = Math.Round(a, decimals, MidpointRounding.AwayFromZero);
            b = Math.Round(b, decimals, MidpointRounding.AwayFromZero);

            return a == b;
        }

        #endregion
    }
}
