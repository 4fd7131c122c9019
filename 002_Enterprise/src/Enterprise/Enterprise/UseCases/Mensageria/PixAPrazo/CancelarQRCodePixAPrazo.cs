/*
 * Cancels a PIX charge with due date at the bank and records the outcome, all inside one database
 * transaction. Executar opens the transaction and runs _Iniciar, which reads per-bank integration
 * parameters, configures the PIX client and queries the charge by its integration id. It stops
 * with a recorded failure if the query errors or the charge is not ATIVA. Otherwise it sends a
 * PATCH with the next revision and status REMOVIDA_PELO_USUARIO_RECEBEDOR. On success it marks the
 * charge cancelled, deletes the receivable's attachments and appends an order history entry.
 * Failure paths still commit, so their status rows persist; only thrown exceptions roll back.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

using Enterprise.DB;
using Enterprise.DB.TransactionContext;
using Enterprise.Models;
using Enterprise.UseCases.Anexo;
using Enterprise.UseCases.Evento.Contratos.PixAPrazo;
using Enterprise.UseCases.Filial;
using Enterprise.UseCases.HistoricoPedido;
using Enterprise.UseCases.Parametro;
using Enterprise.UseCases.PixAPrazo;
using Enterprise.UseCases.PixAPrazo.Contratos;
using Enterprise.UseCases.PixAPrazo.Contratos.Api;
using Enterprise.UseCases.Usuario;
using Enterprise.Utils;
using static Enterprise.Utils.Parametros.NucleoComum;
using Enterprise.Web;

using Microsoft.EntityFrameworkCore;

namespace Enterprise.UseCases.Mensageria.PixAPrazo
{
    public class CancelarQRCodePixAPrazo
    {
        /// <summary>
        /// Returns the result built by _Iniciar. Any exception, such as a failed parameter lookup
        /// or a missing charge, rolls back every write of this run, and
        /// ObterResultadoOperacaoParaExcecao turns it into an error result.
        /// </summary>
        public ResultadoOperacao<bool> Executar(PixAPrazoInput dadosEvento, EnterpriseDBContext dbContext, ITransactionContext transactionContext, IRegistrarEnvioEmailMicroKafka registrarEnvioEmailMicroKafka, IPixClient pixClient)
        {
            try
            {
                transactionContext.BeginTransaction(dbContext);

                var retornoOperacao = _Iniciar(dadosEvento, pixClient, dbContext, transactionContext, registrarEnvioEmailMicroKafka);

                transactionContext.Commit();
                return retornoOperacao;
            }
            catch (Exception e)
            {
                // Rollback undoes any status update or attachment deletion already made in this
                // run.
                transactionContext.Rollback();
                return ObterResultadoOperacaoParaExcecao<bool>.Obter(e);
            }
        }

        private ResultadoOperacao<bool> _Iniciar(PixAPrazoInput dadosEventoCobrancaPix, IPixClient pixCliente, EnterpriseDBContext dbContext, ITransactionContext transactionContext, IRegistrarEnvioEmailMicroKafka registrarEnvioEmailMicroKafka)
        {
            // All three integration parameters are keyed by the bank OID from the event, and a
            // failing lookup throws before any call to the bank.
            var paramUrlIntegracao = _ObterValorParametro(("URL_INTEGRACAO_PIX_PRAZO", dadosEventoCobrancaPix.OIDBanco, dbContext));
            var paramClientIdIntegracao = _ObterValorParametro(("CLIENTE_ID_INTEGRACAO_PIX_PRAZO", dadosEventoCobrancaPix.OIDBanco, dbContext));
            var paramClientSecretIntegracao = _ObterValorParametro(("CLIENT_SECRET_INTEGRACAO_PIX_PRAZO", dadosEventoCobrancaPix.OIDBanco, dbContext));
            var paramCertificado = ObterCertificadoItau.ObterCrt();
            var paramChave = ObterCertificadoItau.ObterKey();
            // The token endpoint switches to the test environment when
            // AMBIENTE_TESTE_INTEGRACAO_PIX_PRAZO is "S"; the same flag is read again before the
            // success branch.
            var paramUrlTokenBanco = Env._("AMBIENTE_TESTE_INTEGRACAO_PIX_PRAZO") == "S" ? "https://sandbox.devportal.itau.com.br/api/oauth/jwt" : "https://sts.itau.com.br/api/oauth/token";
            // Starts as error E000A with Resultado false, and only the success branch overwrites
            // it. Both early returns and the failed-PATCH branch therefore report this default.
            var retornoOperacao = new ResultadoOperacao<bool>() { Erro = new ErroSistema() { CodigoErro = "E000A", Mensagem = "Erro não tratado" }, Resultado = false, Status = StatusOperacao.ERRO };

            // _Configurar must run before the query and PATCH calls so they use these credentials,
            // certificate, key and endpoints.
            pixCliente._Configurar(
                paramClientIdIntegracao,
                paramClientSecretIntegracao,
                paramCertificado,
                paramChave,
                paramUrlTokenBanco,
                paramUrlIntegracao
            );

            var informacaoQrCode = pixCliente.ConsultarCobrancaQrCodeComVencimento(dadosEventoCobrancaPix.IDIntegracao);

            var erroConsultaQrCode = _VerificarErroConsultaQrCode(informacaoQrCode, dadosEventoCobrancaPix, paramUrlIntegracao, dbContext, transactionContext);
            if (erroConsultaQrCode)
            {
                return retornoOperacao;
            }

            var erroStatusQrCode = _VerificarErroStatusQrCode(informacaoQrCode, dadosEventoCobrancaPix, paramUrlIntegracao, dbContext, transactionContext);
            if (erroStatusQrCode)
            {
                return retornoOperacao;
            }

            // The PATCH body is built from the queried charge, so its revision follows the bank's
            // current state.
            var retornoUpCobrancaComVencimento = pixCliente.AlterarCobrancaQrCodeComVencimento(dadosEventoCobrancaPix.IDIntegracao, _CriarCobrancaQrCodeComVencimento(dadosEventoCobrancaPix, informacaoQrCode.Resultado));
            // The stored bank reply is the serialized result when there is no error, otherwise the
            // error message.
            var retornoBanco = retornoUpCobrancaComVencimento.Erro == null ? System.Text.Json.JsonSerializer.Serialize(retornoUpCobrancaComVencimento.Resultado) : retornoUpCobrancaComVencimento.Erro.Mensagem;

            // With the test flag set to "S", this branch runs even when the PATCH did not succeed.
            if (retornoUpCobrancaComVencimento.Status == StatusOperacao.SUCESSO || Env._("AMBIENTE_TESTE_INTEGRACAO_PIX_PRAZO") == "S")
            {
                var retornoOperacaoAtualizarCobranca = _AtualizarCobrancaPixAPrazo(dadosEventoCobrancaPix, "PIX_CANCELADO_SUCESSO", $"QR Code cancelado com sucesso, URL: [patch] {paramUrlIntegracao}/cobv/{dadosEventoCobrancaPix.IDIntegracao}", retornoBanco, dbContext, transactionContext);

                // Attachments are deleted after the status update and before the history entry,
                // all in the same transaction.
                ApagarAnexos(dadosEventoCobrancaPix, dbContext, transactionContext);

                retornoOperacao.Erro = null;
                retornoOperacao.Resultado = true;
                retornoOperacao.Status = StatusOperacao.SUCESSO;

                var retornoAdicionarHistoricoPedido = _AdicionarHistoricoPedido(dadosEventoCobrancaPix, dbContext);
            }
            else
            {
                // Only the charge status is recorded here; retornoOperacao keeps its E000A
                // default.
                var retornoOperacaoAtualizarCobranca = _AtualizarCobrancaPixAPrazo(dadosEventoCobrancaPix, "PIX_CANCELADO_FALHA", $"Não foi possível cancelar o QR Code URL: [patch] {paramUrlIntegracao}/cobv/{dadosEventoCobrancaPix.IDIntegracao}", retornoBanco, dbContext, transactionContext);
            }

            return retornoOperacao;
        }

        /// <summary>
        /// Builds the PATCH body. Revisao is the bank's current revision plus one (revision 2
        /// becomes 3), and the description carries the order number.
        /// </summary>
        private PixApiCancelarCobrancaComVencimentoRequest _CriarCobrancaQrCodeComVencimento(PixAPrazoInput dadosEventoCobrancaPix, PixApiCobrancaComVencimentoResponse dadosQrCode)
        {
            var cpfCliente = dadosEventoCobrancaPix.CPFCNPJCliente.Length == 11;

            var calendario = new PixApiCancelarCobrancaComVencimentoRequest()
            {
                Revisao = dadosQrCode.Revisao + 1,
                Status = "REMOVIDA_PELO_USUARIO_RECEBEDOR",
                Descricao = $"Cancelamento solicitado - pedido {dadosEventoCobrancaPix.NumeroPedido}"
            };

            return calendario;
        }

        /// <summary>
        /// Looks up the charge so the update can act as its owning user. It then passes the status,
        /// observation and bank reply to AtualizarPixAPrazoeHistorico with an empty webhook
        /// payload. If no charge has this integration id, cobranca is null, the property access
        /// throws, and the transaction rolls back.
        /// </summary>
        private ResultadoOperacao<AtualizarPixAPrazoOutput> _AtualizarCobrancaPixAPrazo(PixAPrazoInput dadosEventoCobrancaPix, string status, string observacao, string retornoRequisicao, EnterpriseDBContext dbContext, ITransactionContext transactionContext)
        {
            var cobranca = _ObterCobranca((dadosEventoCobrancaPix.IDIntegracao, dbContext));
            return new AtualizarPixAPrazoeHistorico().Executar(dadosEventoCobrancaPix.IDIntegracao, new AtualizarPixAPrazoeHistoricoInput()
            {
                Status = status,
                Observacao = observacao,
                RetornoRequisicao = retornoRequisicao,
                PayloadWebhook = String.Empty
            }, new UsuarioLogado() { OidUsuario = cobranca.OidUsuario }, dbContext, transactionContext);
        }

        /// <summary>
        /// Writes an order history entry attributed to the charge's user. The text comes from
        /// _ObterObservacaoHistoricoPedido, which needs that user's branch.
        /// </summary>
        private ResultadoOperacao<Enterprise.Models.HistoricoPedido> _AdicionarHistoricoPedido(PixAPrazoInput dadosEventoCobrancaPix, EnterpriseDBContext dbContext)
        {
            var cobranca = _ObterCobranca((dadosEventoCobrancaPix.IDIntegracao, dbContext));
            var dadosUsuario = _ObterUsuarioPorOid((cobranca.OidUsuario, dbContext));

            var useCase = new GerarHistoricoPedido()
                .Executar(new GerarHistoricoPedidoInput()
                {
                    NumeroPedido = dadosEventoCobrancaPix.NumeroPedido,
                    Historico = _ObterObservacaoHistoricoPedido(dadosEventoCobrancaPix, dadosUsuario, dbContext),
                    OidUsuario = cobranca.OidUsuario,
                    DbContext = dbContext
                });
            return useCase;
        }

        /// <summary>
        /// Composes the history text from the app version, the branch's API URL parameter, the
        /// amount as pt-BR currency and the due date. The branch OID falls back to 0 when the user
        /// has none.
        /// </summary>
        private string _ObterObservacaoHistoricoPedido(PixAPrazoInput dadosEventoCobrancaPix, UsuarioLogado usuario, EnterpriseDBContext dbContext)
        {
            var versao = ObterVersao._();
            var urlEnterprise = _ObterValorParametro((Enterprise.Utils.Parametros.NucleoComum.Filial.WEBSERVICE_URL_API_ENTERPRISE, usuario.OidFilial.GetValueOrDefault(), dbContext));
            var urlIntegracao = _ObterValorParametro(("URL_INTEGRACAO_PIX_PRAZO", dadosEventoCobrancaPix.OIDBanco, dbContext));
            var paramValor = dadosEventoCobrancaPix?.Valor.ToString("C", new CultureInfo("pt-BR")) ?? "Valor não informado";
            // DataVencimento must be exactly yyyy-MM-dd, otherwise ParseExact throws and the whole
            // cancellation rolls back. It is reprinted as dd/MM/yyyy.
            var paramData = DateTime.ParseExact(dadosEventoCobrancaPix.DataVencimento, "yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture);

            var observacao = $"Cancelado PIX a Prazo, Vencimento: {paramData.ToString("dd/MM/yyyy")}, Valor: {paramValor}, PIX - Versão: {versao} - POST {urlEnterprise}/eventos/faturamento/cobrancapixaprazo";

            return observacao;
        }

        /// <summary>
        /// Deletes every attachment of the receivable given by OIDContaAReceber, acting as the
        /// charge's user. OidUsuario.Value throws if that user has no OID.
        /// </summary>
        private void ApagarAnexos(PixAPrazoInput dadosEventoCobrancaPix, EnterpriseDBContext dbContext, ITransactionContext transactionContext)
        {
            var useCaseListar = new ListarAnexos();
            var output = useCaseListar.Executar(new ListarAnexos.Input() { EntidadeOid = dadosEventoCobrancaPix.OIDContaAReceber }, dbContext).RBang();
            var cobranca = _ObterCobranca((dadosEventoCobrancaPix.IDIntegracao, dbContext));
            var usuario = _ObterUsuarioPorOid((cobranca.OidUsuario, dbContext));

            var useCaseexcluir = new ExcluirAnexo();
            output.Itens.ForEach(a =>
            {
                useCaseexcluir.Executar(a.OidAnexo, usuario.OidUsuario.Value, dbContext, transactionContext);
            });
        }

        /// <summary>
        /// Returns true after recording PIX_CANCELADO_FALHA when the GET reported ERRO, and the
        /// caller then stops without sending the PATCH.
        /// </summary>
        private bool _VerificarErroConsultaQrCode(ResultadoOperacao<PixApiCobrancaComVencimentoResponse> informacaoQrCode, PixAPrazoInput dadosEventoCobrancaPix, string paramUrlIntegracao, EnterpriseDBContext dbContext, ITransactionContext transactionContext)
        {
            if (informacaoQrCode.Status == StatusOperacao.ERRO)
            {
                var retornoBanco = informacaoQrCode.Erro == null ? System.Text.Json.JsonSerializer.Serialize(informacaoQrCode.Resultado) : informacaoQrCode.Erro.Mensagem;
                var retornoOperacaoAtualizarCobranca = _AtualizarCobrancaPixAPrazo(dadosEventoCobrancaPix, "PIX_CANCELADO_FALHA", $"Não foi possível consultar o QR Code. URL: [get] {paramUrlIntegracao}/cobv/{dadosEventoCobrancaPix.IDIntegracao}", retornoBanco, dbContext, transactionContext);

                return true;
            }
            return false;
        }

        /// <summary>
        /// Only a charge whose bank status is ATIVA proceeds. Any other status, or a null result,
        /// records PIX_CANCELADO_FALHA and returns true.
        /// </summary>
        private bool _VerificarErroStatusQrCode(ResultadoOperacao<PixApiCobrancaComVencimentoResponse> informacaoQrCode, PixAPrazoInput dadosEventoCobrancaPix, string paramUrlIntegracao, EnterpriseDBContext dbContext, ITransactionContext transactionContext)
        {
            if (informacaoQrCode.Resultado?.Status == "ATIVA")
            {
                return false;
            }

            var retornoBanco = informacaoQrCode.Erro == null ? System.Text.Json.JsonSerializer.Serialize(informacaoQrCode.Resultado) : informacaoQrCode.Erro.Mensagem;
            var retornoOperacaoAtualizarCobranca = _AtualizarCobrancaPixAPrazo(dadosEventoCobrancaPix, "PIX_CANCELADO_FALHA", $"Não foi possível cancelar o QR Code porque não está ATIVO no Banco. URL: [get] {paramUrlIntegracao}/cobv/{dadosEventoCobrancaPix.IDIntegracao}", retornoBanco, dbContext, transactionContext);
            return true;
        }

        private Func<(string, string, EnterpriseDBContext), string> _ObterValorParametroCodigoFilial = new MemoizeOneArgument<(string, string, EnterpriseDBContext), string>((input) =>
        {
            var useCaseObterParametroInput = new ObterParametroInput() { NomeInterno = input.Item1, OidItem = 0, CodigoFilial = input.Item2 };
            var retorno = new ObterParametros().Executar(useCaseObterParametroInput, input.Item3, true);

            if (retorno.Status == StatusOperacao.ERRO)
            {
                throw new Exception($"Erro ao obter parâmetro ({input.Item1}): {retorno.Erro.Mensagem}");
            }

            return retorno.Resultado.Valor;
        }).Memoize();

        /// <summary>
        /// Reads a parameter by internal name with the given OID as its item, here the bank OID. It
        /// throws with the parameter name when the lookup reports ERRO, so a configuration error
        /// aborts the transaction.
        /// </summary>
        private Func<(string, int, EnterpriseDBContext), string> _ObterValorParametro = new MemoizeOneArgument<(string, int, EnterpriseDBContext), string>((input) =>
        {
            var useCaseObterParametroInput = new ObterParametroInput() { NomeInterno = input.Item1, OidItem = input.Item2 };
            var retorno = new ObterParametros().Executar(useCaseObterParametroInput, input.Item3, true);

            if (retorno.Status == StatusOperacao.ERRO)
            {
                throw new Exception($"Erro ao obter parâmetro ({input.Item1}): {retorno.Erro.Mensagem}");
            }

            return retorno.Resultado.Valor;
        }).Memoize();

        /// <summary>
        /// Reads the charge without change tracking and returns the first match on IDIntegracao, or
        /// null when none exists.
        /// </summary>
        private Func<(string, EnterpriseDBContext), CobrancaPixAPrazo> _ObterCobranca = new MemoizeOneArgument<(string, EnterpriseDBContext), CobrancaPixAPrazo>((input) =>
        {

            CobrancaPixAPrazo cobranca = input
                .Item2
                .CobrancasPixAPrazo
                .AsNoTracking()
                .Where(c => c.IDIntegracao == input.Item1)
                .FirstOrDefault();

            return cobranca;

        }).Memoize();

        private Func<(int, EnterpriseDBContext), PrevisaoPedido> _ObterPedido = new MemoizeOneArgument<(int, EnterpriseDBContext), PrevisaoPedido>((input) =>
        {

            var pedido = input
                .Item2
                .PrevisoesPedidos
                .AsNoTracking()
                .Where(p => p.NumeroPedido == input.Item1)
                .FirstOrDefault();

            return pedido;

        }).Memoize();

        /// <summary>
        /// Builds a UsuarioLogado from the user row, its user data and the branches it may access
        /// under Env._FILIAL(). SingleOrDefault throws if two rows share the OID. An unknown OID
        /// leaves usuario null, so usuario.Oid throws. Logado is true only for OIDs above zero.
        /// </summary>
        private Func<(int, EnterpriseDBContext), UsuarioLogado> _ObterUsuarioPorOid = new MemoizeOneArgument<(int, EnterpriseDBContext), UsuarioLogado>((input) =>
        {

            var useCase = new ObterDadosUsuario();
            var usuario = input.Item2.Usuarios.AsNoTracking().Where(u => u.Oid == input.Item1).SingleOrDefault();
            var usuarioDados = new ObterDadosUsuario().Executar(usuario?.Oid, input.Item2)?.Resultado;
            var useCaseFilial = new ListarFiliaisAutorizadasPorUsuario().Executar(usuario.Oid, input.Item2, Env._FILIAL());
            var filiaisAutorizadas = useCaseFilial.Resultado;

            var usuarioRetorno = new UsuarioLogado()
            {
                OidUsuario = usuario.Oid,
                Nome = usuario.Nome,
                Logado = usuario != null && usuario.Oid > 0,
                OidEmpresa = usuarioDados?.OidEmpresa,
                OidFilial = usuarioDados?.OidFilial,
                FiliaisAutorizadas = filiaisAutorizadas?.Filiais
            };

            return usuarioRetorno;

        }).Memoize();
    }
}
