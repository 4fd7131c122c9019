/*
 * Handles an event that asks for a deferred-payment PIX charge. It loads the charge record,
 * decides from its status whether generation may run, checks the bank integration parameters, and
 * then asks the PIX client to create a charge with a due date. On success it renders the returned
 * copy-and-paste payload as a PNG QR code, attaches it to the receivable, sends it by e-mail and
 * WhatsApp, and records the outcome on the charge and in the order history. Failures after the
 * bank charge exists go through CancelarPix, which cancels it and marks the charge as failed.
 * Executar owns the database transaction that every later write uses, and the database and
 * parameter lookups go through memoizing delegates held as instance fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.EntityFrameworkCore;
using Enterprise.UseCases.Evento.Contratos.PixAPrazo;

namespace Enterprise.UseCases.Mensageria.PixAPrazo
{
    /// <summary>
    /// Caso de uso para geração do QR Code PIX a Prazo.
    /// </summary>
    public class GerarQRCodePixAPrazo
    {
        /// <summary>
        /// Channel labels that _MontarResultadoCanal writes into the delivery summary, which is
        /// stored as the charge's observation.
        /// </summary>
        public const string CANAL_EMAIL = "E-MAIL";

        public const string CANAL_WHATSAPP = "WHATSAPP";

        /// <summary>
        /// Length cap for the channel summary. _MontarResultadoPorCanal keeps only the first 254
        /// characters of anything longer before it is stored.
        /// </summary>
        private const int TAMANHO_MAXIMO_OBSERVACAO = 254;

        /// <summary>
        /// Statuses from which generation may run, as listed in _StatusPermiteGeracao. A charge in
        /// PIX_GERADO_SUCESSO, or in any status not listed, is skipped with a success result.
        /// </summary>
        private const string STATUS_NA_FILA_PROCESSAMENTO = "NA_FILA_PROCESSAMENTO";

        /// <summary>
        /// Intermediate status set by _RegistrarInicioGeracaoSeNecessario before the bank call. A
        /// charge that already has it is not updated again.
        /// </summary>
        private const string STATUS_GERAR_PIX = "GERAR_PIX";

        /// <summary>
        /// Final statuses written by _AtualizarCobrancaPixAPrazo. FALHA is also written when
        /// parameter validation fails, and it keeps the charge eligible for a later run because it
        /// is one of the allowed statuses.
        /// </summary>
        private const string STATUS_PIX_GERADO_SUCESSO = "PIX_GERADO_SUCESSO";

        private const string STATUS_PIX_GERADO_FALHA = "PIX_GERADO_FALHA";

        /// <summary>
        /// Joins the e-mail and WhatsApp outcomes with " | " and truncates the result to
        /// TAMANHO_MAXIMO_OBSERVACAO. Example: e-mail sent and WhatsApp failed with "timeout" gives
        /// "Canal E-MAIL: sucesso. | Canal WHATSAPP: falha - timeout". Only the WhatsApp part
        /// receives a destination, so a phone number appears only when WhatsApp succeeds and a
        /// number is known.
        /// </summary>
        public static string _MontarResultadoPorCanal(
            bool emailEnviado,
            string erroEmail,
            bool whatsappEnviado,
            string erroWhatsapp,
            string telefoneWhatsapp = null)
        {
            var resultado =
                _MontarResultadoCanal(CANAL_EMAIL, emailEnviado, erroEmail)
                + " | "
                + _MontarResultadoCanal(CANAL_WHATSAPP, whatsappEnviado, erroWhatsapp, telefoneWhatsapp);

            // Substring keeps characters 0 to 253. A 300-character summary therefore loses its
            // tail, which is the WhatsApp part.
            return resultado.Length <= TAMANHO_MAXIMO_OBSERVACAO
                ? resultado
                : resultado.Substring(0, TAMANHO_MAXIMO_OBSERVACAO);
        }

        /// <summary>
        /// Logger named after this class. It records skipped events and steps that fail without
        /// aborting the flow.
        /// </summary>
        Enterprise.Logging.Log log = new Enterprise.Logging.Log(nameof(GerarQRCodePixAPrazo));

        /// <summary>
        /// Reads a parameter scoped to a branch code, with OidItem fixed at 0. Unlike
        /// _ObterValorParametro, it throws when the lookup reports ERRO. Inside _EnviarEmail the
        /// exception is caught by _Iniciar as an e-mail failure, and inside _EnviarWhatsapp it
        /// becomes an error result. The lambda goes through MemoizeOneArgument keyed on the whole
        /// tuple, DbContext instance included.
        /// </summary>
        Func<(string NomeInterno, string CodigoFilial, Enterprise.DB.EnterpriseDBContext DbContext), string> _ObterValorParametroCodigoFilial = new Enterprise.Utils.MemoizeOneArgument<(string, string, Enterprise.DB.EnterpriseDBContext), string>(((string nomeInterno, string codigoFilial, Enterprise.DB.EnterpriseDBContext dbContext) input) =>
        {
            var paramInput = new Enterprise.UseCases.Parametro.ObterParametroInput
            {
                NomeInterno = input.nomeInterno,
                OidItem = 0,
                CodigoFilial = input.codigoFilial
            };

            var getParamOutput = new Enterprise.UseCases.Parametro.ObterParametros().Executar(paramInput, input.dbContext, true);
            if (getParamOutput.Status == StatusOperacao.ERRO)
            {
                throw new Exception($"Erro ao obter parâmetro ({input.nomeInterno}): {getParamOutput.Erro.Mensagem}");
            }

            return getParamOutput.Resultado.Valor;
        }).Memoize();

        /// <summary>
        /// Reads a parameter scoped to a bank oid passed as OidItem. An ERRO status becomes an
        /// empty string instead of an exception, which lets _ExecutarValidacoes treat a missing
        /// parameter as a failed rule through IsNullOrEmpty.
        /// </summary>
        Func<(string NomeInterno, int OidBanco, Enterprise.DB.EnterpriseDBContext DbContext), string> _ObterValorParametro = new Enterprise.Utils.MemoizeOneArgument<(string, int, Enterprise.DB.EnterpriseDBContext), string>(((string nomeInterno, int oidBanco, Enterprise.DB.EnterpriseDBContext dbContext) input) =>
        {
            var paramInput = new Enterprise.UseCases.Parametro.ObterParametroInput
            {
                NomeInterno = input.nomeInterno,
                OidItem = input.oidBanco
            };

            var getParamOutput = new Enterprise.UseCases.Parametro.ObterParametros().Executar(paramInput, input.dbContext, true);
            if (getParamOutput.Status == StatusOperacao.ERRO)
            {
                return string.Empty;
            }

            return getParamOutput.Resultado.Valor;
        }).Memoize();

        /// <summary>
        /// Loads the charge by integration id without change tracking and returns null when no row
        /// matches. Later callers in this flow read only OidUsuario from it, so a status change
        /// made after the first read does not affect them.
        /// </summary>
        Func<(string IDIntegracao, Enterprise.DB.EnterpriseDBContext DbContext), Enterprise.Models.CobrancaPixAPrazo> _ObterCobranca = new Enterprise.Utils.MemoizeOneArgument<(string, Enterprise.DB.EnterpriseDBContext), Enterprise.Models.CobrancaPixAPrazo>(((string idIntegracao, Enterprise.DB.EnterpriseDBContext dbContext) input) =>
        {
            var cobranca = input.dbContext.CobrancasPixAPrazo
                .AsNoTracking()
                .Where(c => c.IDIntegracao == input.idIntegracao)
                .FirstOrDefault();

            return cobranca;
        }).Memoize();

        /// <summary>
        /// Returns null at once for a null or blank branch code. This happens when
        /// substituirVariaveisEmail passes pedido?.CodigoFilial for an order that was not found,
        /// and callers then read filial?.Nome as null.
        /// </summary>
        Func<(string CodigoFilial, Enterprise.DB.EnterpriseDBContext DbContext), Enterprise.Models.Filial> _ObterFilialPorCodigo = new Enterprise.Utils.MemoizeOneArgument<(string, Enterprise.DB.EnterpriseDBContext), Enterprise.Models.Filial>(((string codigoFilial, Enterprise.DB.EnterpriseDBContext dbContext) input) =>
        {
            if (string.IsNullOrWhiteSpace(input.codigoFilial))
            {
                return null;
            }

            return input.dbContext.Filiais
                .AsNoTracking()
                .Where(f => f.CodigoFilial == input.codigoFilial)
                .FirstOrDefault();
        }).Memoize();

        /// <summary>
        /// Reads the order forecast record. Its CodigoFilial selects the branch parameters and the
        /// company name used in messages.
        /// </summary>
        Func<(int NumeroPedido, Enterprise.DB.EnterpriseDBContext DbContext), Enterprise.Models.PrevisaoPedido> _ObterPedido = new Enterprise.Utils.MemoizeOneArgument<(int, Enterprise.DB.EnterpriseDBContext), Enterprise.Models.PrevisaoPedido>(((int numeroPedido, Enterprise.DB.EnterpriseDBContext dbContext) input) =>
        {
            var previsaoPedido = input.dbContext.PrevisoesPedidos
                .AsNoTracking()
                .Where(p => p.NumeroPedido == input.numeroPedido)
                .FirstOrDefault();

            return previsaoPedido;
        }).Memoize();

        /// <summary>
        /// Reads the sales order record. Only _EnviarWhatsapp uses it, to obtain the customer oid
        /// for the message.
        /// </summary>
        Func<(int NumeroPedido, Enterprise.DB.EnterpriseDBContext DbContext), Enterprise.Models.Pedido> _ObterPedidoVenda = new Enterprise.Utils.MemoizeOneArgument<(int, Enterprise.DB.EnterpriseDBContext), Enterprise.Models.Pedido>(((int numeroPedido, Enterprise.DB.EnterpriseDBContext dbContext) input) =>
        {
            var pedido = input.dbContext.Pedidos
                .AsNoTracking()
                .Where(p => p.NumeroPedido == input.numeroPedido)
                .FirstOrDefault();

            return pedido;
        }).Memoize();

        /// <summary>
        /// Builds a UsuarioLogado for a charge owner. The user row supplies Oid and Nome,
        /// ObterDadosUsuario supplies the company and branch oids, and
        /// ListarFiliaisAutorizadasPorUsuario supplies the authorised branches. OidEmpresa and
        /// OidFilial stay null when ObterDadosUsuario returns no result. _EnviarEmail reads
        /// OidEmpresa.Value, so that case ends in the e-mail catch in _Iniciar.
        /// </summary>
        Func<(int OidUsuario, Enterprise.DB.EnterpriseDBContext DbContext), Enterprise.Web.UsuarioLogado> _ObterUsuarioPorOid = new Enterprise.Utils.MemoizeOneArgument<(int, Enterprise.DB.EnterpriseDBContext), Enterprise.Web.UsuarioLogado>(((int oidUsuario, Enterprise.DB.EnterpriseDBContext dbContext) input) =>
        {
            var checkUsuario = new Enterprise.UseCases.Usuario.ObterDadosUsuario();
            var usuario = input.dbContext.Usuarios.AsNoTracking().Where(u => u.Oid == input.oidUsuario).SingleOrDefault();

            var getDadosUsuario = new Enterprise.UseCases.Usuario
                .ObterDadosUsuario()
                .Executar(usuario?.Oid, input.dbContext)
                .Resultado;

            var liberacaoEmpresasOutput = new Enterprise.UseCases.Filial
                .ListarFiliaisAutorizadasPorUsuario()
                .Executar(usuario.Oid, input.dbContext)
                .Resultado;

            var usuarioLogado = new Enterprise.Web.UsuarioLogado
            {
                OidUsuario = usuario.Oid,
                Logado = usuario is not null && usuario.Oid > 0,
                Nome = usuario.Nome,
                OidEmpresa = getDadosUsuario?.OidEmpresa,
                OidFilial = getDadosUsuario?.OidFilial,
                FiliaisAutorizadas = liberacaoEmpresasOutput?.Filiais
            };

            return usuarioLogado;
        }).Memoize();

        /// <summary>
        /// Checks that a URL, a client id and a client secret exist for the event's bank. When a
        /// rule fails, the charge moves to PIX_GERADO_FALHA with the pipeline's message as its
        /// observation. The update runs in the caller's transaction, so Executar commits it even
        /// though the result is an error. The user recorded on that update is fixed at oid 7.
        /// </summary>
        public Enterprise.Validacoes.ResultadoValidacao<PixAPrazoInput> _ExecutarValidacoes(PixAPrazoInput dados, Enterprise.DB.EnterpriseDBContext dbContext, Enterprise.DB.TransactionContext.ITransactionContext transactionContext)
        {
            var validacaoPipeline = new Enterprise.Validacoes.PipelineValidacoes<PixAPrazoInput>(dados)

                .Adicionar(
                    _ => !string.IsNullOrEmpty(_ObterValorParametro(("URL_INTEGRACAO_PIX_PRAZO", dados.OIDBanco, dbContext))),
                    _ => $"Paramêtro de URL de integração PIX a prazo não cadastrado para [{dados.OIDBanco}]"
                )

                .Adicionar(
                    _ => !string.IsNullOrEmpty(_ObterValorParametro(("CLIENTE_ID_INTEGRACAO_PIX_PRAZO", dados.OIDBanco, dbContext))),
                    _ => $"Paramêtro de Client ID de integração PIX a prazo não cadastrado para [{dados.OIDBanco}]"
                )

                .Adicionar(
                    _ => !string.IsNullOrEmpty(_ObterValorParametro(("CLIENT_SECRET_INTEGRACAO_PIX_PRAZO", dados.OIDBanco, dbContext))),
                    _ => $"Paramêtro de Client Secret de integração PIX a prazo não cadastrado para [{dados.OIDBanco}]"
                );

            var resultadoValidacao = validacaoPipeline.Executar();

            if (!resultadoValidacao.DadosValidos)
            {
                new Enterprise.UseCases.PixAPrazo.AtualizarPixAPrazoeHistorico().Executar(dados.IDIntegracao, new Enterprise.UseCases.PixAPrazo.Contratos.AtualizarPixAPrazoeHistoricoInput{
                    Status = STATUS_PIX_GERADO_FALHA,
                    Observacao = resultadoValidacao.Mensagem,
                    RetornoRequisicao = string.Empty,
                    PayloadWebhook = string.Empty
                }, new Web.UsuarioLogado { OidUsuario = 7 }, dbContext, transactionContext);

                return resultadoValidacao;
            }

            return resultadoValidacao;
        }


        #region Execução Principal


        /// <summary>
        /// Entry point for one event. The transaction opens first so that every write below,
        /// including the status updates made on failure paths, belongs to it. The charge is loaded,
        /// and a missing charge returns an error. A status that does not allow generation returns
        /// success with no work. Otherwise the charge is marked GERAR_PIX, the parameters are
        /// validated, and _Iniciar runs. Error results are still committed, so recorded failures
        /// persist. Only an exception triggers Rollback, which also discards the GERAR_PIX mark,
        /// and it is then converted into an error result.
        /// </summary>
        public ResultadoOperacao<bool> Executar(PixAPrazoInput dadosEvento, Enterprise.DB.EnterpriseDBContext dbContext, Enterprise.DB.TransactionContext.ITransactionContext transactionContext, IRegistrarEnvioEmailMicroKafka registrarEnvioEmailMicroKafka, Enterprise.UseCases.PixAPrazo.Contratos.Api.IPixClient pixClient, Enterprise.UseCases.Anexo.IAnexarDocumento anexarDocumento)
        {
            try
            {
                transactionContext.BeginTransaction(dbContext);

                ResultadoOperacao<bool> resultado;

                var cobranca = _ObterCobranca((dadosEvento.IDIntegracao, dbContext));
                // Only reads have happened at this point, so the commit below has nothing of this
                // class's to persist for a missing charge.
                if (cobranca == null)
                {
                    resultado = _ObterResultadoErroValidacao("Registro não encontrado.");
                }
                else if (!_StatusPermiteGeracao(cobranca.Status))
                {
                    // This path returns SUCCESS, so a second event for a charge that is already
                    // generated does not create another charge at the bank.
                    resultado = _ObterResultadoEventoDeGeracaoIgnorado(dadosEvento.IDIntegracao, cobranca.Status);
                }
                else
                {
                    ResultadoOperacao<bool> resultadoInicioGeracao = _RegistrarInicioGeracaoSeNecessario(dadosEvento.IDIntegracao, cobranca, dbContext, transactionContext);
                    if (resultadoInicioGeracao.Status == StatusOperacao.ERRO)
                    {
                        resultado = resultadoInicioGeracao;
                    }
                    else
                    {
                        // Runs after the GERAR_PIX mark, so a validation failure moves the charge
                        // from GERAR_PIX to PIX_GERADO_FALHA.
                        var validacoes = _ExecutarValidacoes(dadosEvento, dbContext, transactionContext);
                        if (!validacoes.DadosValidos)
                        {
                            // The failure status was already stored by _ExecutarValidacoes. This
                            // branch only wraps its message into an E000A error.
                            resultado = new ResultadoOperacao<bool>()
                            {
                                Resultado = false,
                                Status = StatusOperacao.ERRO,
                                Erro = new ErroSistema
                                {
                                    CodigoErro = "E000A",
                                    Mensagem = new Enterprise.UseCases.Erros.ObterMensagemErro().Executar("E000A", new Dictionary<string, string> { { "%mensagem", validacoes.Mensagem } })
                                }
                            };
                        }
                        else
                        {
                            resultado = _Iniciar(dadosEvento, pixClient, dbContext, transactionContext, registrarEnvioEmailMicroKafka, anexarDocumento);
                        }
                    }
                }

                // Reached by both success and error results, and the reason failure records
                // survive.
                transactionContext.Commit();

                return resultado;
            }
            catch (Exception erro)
            {
                transactionContext.Rollback();
                return Utils.ObterResultadoOperacaoParaExcecao<bool>.Obter(erro);
            }
        }

        /// <summary>
        /// Wraps a message into error code E000A. ObterMensagemErro fills the %mensagem placeholder
        /// in that code's text.
        /// </summary>
        private ResultadoOperacao<bool> _ObterResultadoErroValidacao(string mensagem)
        {
            return new ResultadoOperacao<bool>()
            {
                Resultado = false,
                Status = StatusOperacao.ERRO,
                Erro = new ErroSistema
                {
                    CodigoErro = "E000A",
                    Mensagem = new Enterprise.UseCases.Erros.ObterMensagemErro().Executar("E000A", new Dictionary<string, string> { { "%mensagem", mensagem } })
                }
            };
        }

        /// <summary>
        /// Examples: NA_FILA_PROCESSAMENTO gives true, PIX_GERADO_SUCESSO gives false, and null
        /// gives false because Contains compares with Equals instead of throwing.
        /// </summary>
        private bool _StatusPermiteGeracao(string statusAtual)
        {
            return new[]
            {
                STATUS_NA_FILA_PROCESSAMENTO,
                STATUS_GERAR_PIX,
                STATUS_PIX_GERADO_FALHA
            }.Contains(statusAtual);
        }

        /// <summary>
        /// Logs the status and reports success, so an event for a charge outside the allowed
        /// statuses is consumed without an error.
        /// </summary>
        private ResultadoOperacao<bool> _ObterResultadoEventoDeGeracaoIgnorado(string idIntegracao, string statusAtual)
        {
            log.Info($"Cobranca Pix a Prazo [{idIntegracao}] esta em [{statusAtual}] e nao sera reprocessada para geracao.");

            return new ResultadoOperacao<bool>()
            {
                Resultado = true,
                Erro = null,
                Status = StatusOperacao.SUCESSO
            };
        }

        /// <summary>
        /// Marks the charge as GERAR_PIX under its owner's user oid unless it already has that
        /// status, so a repeated run does not repeat the update. A failed update is logged and
        /// returned as ERRO, which stops Executar before validation and before the bank call.
        /// </summary>
        private ResultadoOperacao<bool> _RegistrarInicioGeracaoSeNecessario(
            string idIntegracao,
            Enterprise.Models.CobrancaPixAPrazo cobranca,
            Enterprise.DB.EnterpriseDBContext dbContext,
            Enterprise.DB.TransactionContext.ITransactionContext transactionContext)
        {
            if (cobranca.Status == STATUS_GERAR_PIX)
            {
                return new ResultadoOperacao<bool>()
                {
                    Resultado = true,
                    Erro = null,
                    Status = StatusOperacao.SUCESSO
                };
            }

            var resultadoAtualizarCobranca = new Enterprise.UseCases.PixAPrazo.AtualizarPixAPrazoeHistorico().Executar(idIntegracao, new Enterprise.UseCases.PixAPrazo.Contratos.AtualizarPixAPrazoeHistoricoInput
            {
                Status = STATUS_GERAR_PIX,
                Observacao = "Gerando QR Code PIX a Prazo.",
                RetornoRequisicao = string.Empty,
                PayloadWebhook = string.Empty
            }, new Enterprise.Web.UsuarioLogado { OidUsuario = cobranca.OidUsuario }, dbContext, transactionContext);

            if (resultadoAtualizarCobranca.Status == StatusOperacao.ERRO)
            {
                log.Error($"Erro ao atualizar CobrancaPixAPrazo para GERAR_PIX: [{resultadoAtualizarCobranca.Erro?.Mensagem}] | IDIntegracao: [{idIntegracao}]");

                return new ResultadoOperacao<bool>()
                {
                    Resultado = false,
                    Erro = resultadoAtualizarCobranca.Erro,
                    Status = StatusOperacao.ERRO
                };
            }

            return new ResultadoOperacao<bool>()
            {
                Resultado = true,
                Erro = null,
                Status = StatusOperacao.SUCESSO
            };
        }

        /// <summary>
        /// Runs the bank call and everything after it. The client must be configured with
        /// credentials, certificate pair and endpoints before CriarCobrancaQrCodeComVencimento is
        /// called. After a successful charge, a failure in QR generation, in attachment, or on both
        /// delivery channels goes through CancelarPix, while one failed channel is only logged.
        /// When the bank call itself fails, nothing is cancelled and the charge is marked failed
        /// with the bank's error text.
        /// </summary>
        private ResultadoOperacao<bool> _Iniciar(
            PixAPrazoInput dadosEventoCobrancaPix,
            Enterprise.UseCases.PixAPrazo.Contratos.Api.IPixClient pixCliente,
            Enterprise.DB.EnterpriseDBContext dbContext,
            Enterprise.DB.TransactionContext.ITransactionContext transactionContext,
            IRegistrarEnvioEmailMicroKafka registrarEnvioEmailMicroKafka,
            Enterprise.UseCases.Anexo.IAnexarDocumento anexarDocumento)
        {
            // These three values were checked as non-empty for the same bank oid by
            // _ExecutarValidacoes just before this call.
            var paramUrlIntegracao = _ObterValorParametro(("URL_INTEGRACAO_PIX_PRAZO", dadosEventoCobrancaPix.OIDBanco, dbContext));
            var paramClienteId = _ObterValorParametro(("CLIENTE_ID_INTEGRACAO_PIX_PRAZO", dadosEventoCobrancaPix.OIDBanco, dbContext));
            var paramClientSecret = _ObterValorParametro(("CLIENT_SECRET_INTEGRACAO_PIX_PRAZO", dadosEventoCobrancaPix.OIDBanco, dbContext));
            var crt = Enterprise.Utils.ObterCertificadoItau.ObterCrt();
            var key = Enterprise.Utils.ObterCertificadoItau.ObterKey();
            // The environment variable equal to "S" selects the sandbox token endpoint. Any other
            // value, including an unset variable, selects the production one.
            var urlOauth = Enterprise.Utils.Env.Get("AMBIENTE_TESTE_INTEGRACAO_PIX_PRAZO") == "S"
                ? "https://sandbox.devportal.itau.com.br/api/oauth/jwt"
                : "https://sts.itau.com.br/api/oauth/token";

            pixCliente._Configurar(paramClienteId, paramClientSecret, crt, key, urlOauth, paramUrlIntegracao);

            // The request body comes only from the event data. The integration id is passed
            // separately, and the stored observation reports it as the segment after /cobv/.
            var response = pixCliente.CriarCobrancaQrCodeComVencimento(dadosEventoCobrancaPix.IDIntegracao, _CriarCobrancaQrCodeComVencimento(dadosEventoCobrancaPix));

            if (response.Status == StatusOperacao.SUCESSO)
            {
                string nomeArquivoQrCode;
                byte[] qrCodeBytes;
                string qrCodeCaminhoArquivoDisco;
                string qrCodeBase64;

                // Any exception while building the PNG, writing the temp file or encoding it to
                // base64 cancels the charge already created at the bank, because no usable QR
                // image exists.
                try
                {
                    nomeArquivoQrCode = $"CobrancaPIXAPRAZO.{dadosEventoCobrancaPix.IDIntegracao}.png";
                    qrCodeBytes = _GerarQrCode(nomeArquivoQrCode, response.Resultado);
                    qrCodeCaminhoArquivoDisco = _SalvarQrCodeTemp(qrCodeBytes, dadosEventoCobrancaPix.IDIntegracao, nomeArquivoQrCode);
                    qrCodeBase64 = Convert.ToBase64String(qrCodeBytes);
                }
                catch (Exception erroQrCode)
                {
                    var erroGeracaoQrCode = $"Erro na geração do QR Code PIX a Prazo.: [{Enterprise.Utils.ObterResultadoOperacaoParaExcecao<Enterprise.UseCases.Contratos.AdiconarEventoSucessoOutput>.Obter(erroQrCode).Erro?.Mensagem}]";
                    return CancelarPix(dadosEventoCobrancaPix, pixCliente, dbContext, transactionContext, registrarEnvioEmailMicroKafka, paramUrlIntegracao, erroGeracaoQrCode);
                }

                // The QR file must exist on disk here. _AnexarQrCode checks for it and returns an
                // error otherwise.
                var resultadoAnexo = _AnexarQrCode(qrCodeCaminhoArquivoDisco, dadosEventoCobrancaPix, dbContext, transactionContext, anexarDocumento);

                // Placeholders only. Both are overwritten inside the attachment-success branch,
                // and the other branch returns, so their initial statuses are never read.
                var resultadoEmail = new ResultadoOperacao<Enterprise.UseCases.Contratos.AdiconarEventoSucessoOutput>
                {
                    Status = StatusOperacao.SUCESSO,
                    Resultado = null,
                    Erro = null
                };

                var resultadoWhatsapp = new ResultadoOperacao<EnviarWhatsappPixAPrazoOutput>
                {
                    Status = StatusOperacao.ERRO,
                    Resultado = null,
                    Erro = null
                };

                if (resultadoAnexo.Status == StatusOperacao.SUCESSO)
                {
                    // Re-reads the charge to find its owner. The owner's UsuarioLogado supplies
                    // the user and company oids that the e-mail event and the attachment removal
                    // require.
                    var cobrancaParaEmail = _ObterCobranca((dadosEventoCobrancaPix.IDIntegracao, dbContext));
                    var usuarioLogado = _ObterUsuarioPorOid((cobrancaParaEmail.OidUsuario, dbContext));

                    try
                    {
                        // The inner catch turns e-mail exceptions into a failed result so that
                        // WhatsApp is still attempted. Such exceptions include a missing branch
                        // parameter, a non-numeric SMTP port or empty nullable oids. Only
                        // exceptions from the steps after it reach the outer catch.
                        try
                        {
                            resultadoEmail = _EnviarEmail(
                                response.Resultado.PixCopiaECola,
                                nomeArquivoQrCode,
                                qrCodeBase64,
                                dadosEventoCobrancaPix,
                                dbContext,
                                transactionContext,
                                registrarEnvioEmailMicroKafka,
                                usuarioLogado
                            );
                        }
                        catch (Exception erroEmail)
                        {
                            resultadoEmail = Enterprise.Utils.ObterResultadoOperacaoParaExcecao<Enterprise.UseCases.Contratos.AdiconarEventoSucessoOutput>.Obter(erroEmail);
                            log.Error("Excecao no envio de e-mail da cobranca Pix a Prazo. IDIntegracao: [" + dadosEventoCobrancaPix.IDIntegracao + "] - " + resultadoEmail.Erro?.Mensagem);
                        }

                        // The temporary PNG is removed once the e-mail step has run, whether or
                        // not it succeeded. Its content is still held in qrCodeBase64 and in the
                        // stored attachment.
                        if (System.IO.File.Exists(qrCodeCaminhoArquivoDisco))
                        {
                            System.IO.File.Delete(qrCodeCaminhoArquivoDisco);
                        }

                        resultadoWhatsapp = _EnviarWhatsapp(response.Resultado.PixCopiaECola, dadosEventoCobrancaPix, dbContext, usuarioLogado);

                        var emailEnviado = resultadoEmail.Status == StatusOperacao.SUCESSO;
                        var whatsappEnviado = resultadoWhatsapp.Status == StatusOperacao.SUCESSO;

                        // Delivery counts as failed only when both channels fail. The attachment
                        // is removed first, then the bank charge is cancelled with both error
                        // texts. Example: e-mail error "A" and WhatsApp error "B" end with
                        // "E-mail: A | WhatsApp: B".
                        if (!emailEnviado && !whatsappEnviado)
                        {
                            var excluirAnexo = new Enterprise.UseCases.Anexo.ExcluirAnexo();
                            var resultadoExcluirAnexo = excluirAnexo.Executar(resultadoAnexo.Resultado.OidAnexo, usuarioLogado.OidUsuario.Value, dbContext, transactionContext);
                            // A failed attachment removal is only logged, and cancellation still
                            // proceeds.
                            if (resultadoExcluirAnexo.Status == StatusOperacao.ERRO)
                            {
                                log.Error($"Erro ao ExcluirAnexo CobrancaPixAPrazo: [{resultadoExcluirAnexo.Erro.Mensagem}] | OidAnexo: [{resultadoAnexo.Resultado.OidAnexo}], OidUsuario: [{usuarioLogado.OidUsuario.Value}]");
                            }

                            var erroEnvio = "Erro ao enviar cobranca Pix por e-mail e WhatsApp - E-mail: " + resultadoEmail.Erro?.Mensagem + " | WhatsApp: " + resultadoWhatsapp.Erro?.Mensagem;
                            return CancelarPix(dadosEventoCobrancaPix, pixCliente, dbContext, transactionContext, registrarEnvioEmailMicroKafka, paramUrlIntegracao, erroEnvio);
                        }

                        // When one channel succeeds, the charge stays generated. The failed
                        // channel is logged here and also appears in the channel summary stored
                        // below.
                        if (!emailEnviado)
                        {
                            log.Error("Falha no envio por e-mail da cobranca Pix a Prazo, porem o WhatsApp foi enviado. IDIntegracao: [" + dadosEventoCobrancaPix.IDIntegracao + "] - " + resultadoEmail.Erro?.Mensagem);
                        }

                        if (!whatsappEnviado)
                        {
                            log.Error("Falha no envio por WhatsApp da cobranca Pix a Prazo, porem o e-mail foi enviado. IDIntegracao: [" + dadosEventoCobrancaPix.IDIntegracao + "] - " + resultadoWhatsapp.Erro?.Mensagem);
                        }
                    }
                    catch (Exception erroEmail)
                    {
                        // Reached by exceptions outside the e-mail call, such as a failing file
                        // deletion. It is handled like a failure of both channels, with the
                        // exception text as the cancellation reason.
                        var excluirAnexo = new Enterprise.UseCases.Anexo.ExcluirAnexo();
                        var resultadoExcluirAnexo = excluirAnexo.Executar(resultadoAnexo.Resultado.OidAnexo, usuarioLogado.OidUsuario.Value, dbContext, transactionContext);
                        if (resultadoExcluirAnexo.Status == StatusOperacao.ERRO)
                        {
                            log.Error($"Erro ao ExcluirAnexo CobrancaPixAPrazo: [{resultadoExcluirAnexo.Erro.Mensagem}] | OidAnexo: [{resultadoAnexo.Resultado.OidAnexo}], OidUsuario: [{usuarioLogado.OidUsuario.Value}]");
                        }

                        var erroEmail1 = $"Erro ao enviar email com o QR Code PIX a Prazo.: [{Enterprise.Utils.ObterResultadoOperacaoParaExcecao<Enterprise.UseCases.Contratos.AdiconarEventoSucessoOutput>.Obter(erroEmail).Erro?.Mensagem}]";
                        return CancelarPix(dadosEventoCobrancaPix, pixCliente, dbContext, transactionContext, registrarEnvioEmailMicroKafka, paramUrlIntegracao, erroEmail1);
                    }
                }
                else
                {
                    // A null error message adds nothing after the prefix, because concatenating
                    // null yields an empty string.
                    var erroAnexo = "Erro ao anexar QR Code. " + resultadoAnexo?.Erro?.Mensagem;
                    return CancelarPix(dadosEventoCobrancaPix, pixCliente, dbContext, transactionContext, registrarEnvioEmailMicroKafka, paramUrlIntegracao, erroAnexo);
                }

                // The full bank response, serialized as JSON, is stored as the request return of
                // the charge.
                var retornoRequisicao = System.Text.Json.JsonSerializer.Serialize(response.Resultado);
                var resultadoPorCanal = _MontarResultadoPorCanal(
                    resultadoEmail.Status == StatusOperacao.SUCESSO,
                    resultadoEmail.Erro?.Mensagem,
                    resultadoWhatsapp.Status == StatusOperacao.SUCESSO,
                    resultadoWhatsapp.Erro?.Mensagem,
                    resultadoWhatsapp.Resultado?.Telefone);

                // response.Status is always SUCESSO in this branch, so this writes
                // PIX_GERADO_SUCESSO. The channel summary is never blank, so it always replaces
                // the default observation.
                var resultadoAtualizarCobranca = _AtualizarCobrancaPixAPrazo(
                    dadosEventoCobrancaPix,
                    response.Status == StatusOperacao.SUCESSO,
                    retornoRequisicao,
                    paramUrlIntegracao,
                    dbContext,
                    transactionContext,
                    resultadoPorCanal
                );

                // A failed final update is logged together with the event data and returned as
                // ERRO. No cancellation runs on this path.
                if (resultadoAtualizarCobranca.Status == StatusOperacao.ERRO)
                {
                    log.Error($"Erro ao Atualizar CobrancaPixAPrazo: [{resultadoAtualizarCobranca.Erro.Mensagem}] | parâmetros de entrada dadosEventoCobrancaPix: [{dadosEventoCobrancaPix}]," +
                                                                                        $" retornoRequisicao: [{retornoRequisicao}], paramUrlIntegracao: [{paramUrlIntegracao}].");
                    return new ResultadoOperacao<bool>()
                    {
                        Resultado = false,
                        Erro = resultadoAtualizarCobranca.Erro,
                        Status = StatusOperacao.ERRO
                    };
                }
                else
                {
                    // History writes follow the generated status, and their error results are only
                    // logged, so they leave the SUCCESS result unchanged. The e-mail history entry
                    // is written whenever this point is reached, even when only WhatsApp
                    // succeeded. An exception here is not caught in this method and makes Executar
                    // roll back; one example is a due date not in yyyy-MM-dd form.
                    var resultadoAdicionarHistoricoPedido = _AdicionarHistoricoPedido(dadosEventoCobrancaPix, response.Resultado?.PixCopiaECola ?? string.Empty, dbContext);
                    if (resultadoAdicionarHistoricoPedido.Status == StatusOperacao.ERRO)
                    {
                        log.Error($"Erro ao Adicionar HistoricoPedido: [{resultadoAdicionarHistoricoPedido.Erro.Mensagem}] | parâmetros de entrada dadosEventoCobrancaPix: [{dadosEventoCobrancaPix}]");
                    }

                    // The WhatsApp entry needs the phone number from the send result, so it is
                    // written only when that result exists.
                    if (resultadoWhatsapp.Status == StatusOperacao.SUCESSO && resultadoWhatsapp.Resultado != null)
                    {
                        var resultadoHistoricoWhatsapp = _AdicionarHistoricoPedidoWhatsapp(dadosEventoCobrancaPix, resultadoWhatsapp.Resultado, dbContext);
                        if (resultadoHistoricoWhatsapp.Status == StatusOperacao.ERRO)
                        {
                            log.Error($"Erro ao Adicionar HistoricoPedido do WhatsApp: [{resultadoHistoricoWhatsapp.Erro?.Mensagem}] | IDIntegracao: [{dadosEventoCobrancaPix.IDIntegracao}]");
                        }
                    }

                    return new ResultadoOperacao<bool>()
                    {
                        Resultado = true,
                        Erro = null,
                        Status = StatusOperacao.SUCESSO
                    };
                }
            }
            else
            {
                // The bank call failed, so no charge exists to cancel. The charge is marked
                // PIX_GERADO_FALHA with the bank's error message as its request return, and an
                // E000C error is returned.
                var erroMensagem = response.Erro?.Mensagem;
                _AtualizarCobrancaPixAPrazo(dadosEventoCobrancaPix, false, erroMensagem, paramUrlIntegracao, dbContext, transactionContext);

                return new ResultadoOperacao<bool>()
                {
                    Resultado = false,
                    Status = StatusOperacao.ERRO,
                    Erro = new ErroSistema { CodigoErro = "E000C", Mensagem = "Erro ao criar cobranca pix a prazo:" + erroMensagem },
                };
            }
        }

        /// <summary>
        /// Cancela o PIX e registra a falha na cobrança.
        /// </summary>
        private ResultadoOperacao<bool> CancelarPix(
            PixAPrazoInput dadosEventoCobrancaPix,
            Enterprise.UseCases.PixAPrazo.Contratos.Api.IPixClient pixCliente,
            Enterprise.DB.EnterpriseDBContext dbContext, Enterprise.DB.TransactionContext.ITransactionContext transactionContext,
            IRegistrarEnvioEmailMicroKafka registrarEnvioEmailMicroKafka,
            string paramUrlIntegracao,
            string mensagemErro)
        {
            // Cancels the charge through CancelarQRCodePixAPrazo, then marks it PIX_GERADO_FALHA
            // with mensagemErro as the request return. Both steps run in the caller's transaction.
            // The result is always an E000C error carrying mensagemErro.
            var cancelarQRCodePixAPrazo = new CancelarQRCodePixAPrazo();
            var resultadoCancelamento = cancelarQRCodePixAPrazo.Executar(dadosEventoCobrancaPix, dbContext, transactionContext, registrarEnvioEmailMicroKafka, pixCliente);
            _AtualizarCobrancaPixAPrazo(dadosEventoCobrancaPix, false, mensagemErro, paramUrlIntegracao, dbContext, transactionContext);

            return new ResultadoOperacao<bool>()
            {
                Resultado = false,
                Status = StatusOperacao.ERRO,
                Erro = new ErroSistema { CodigoErro = "E000C", Mensagem = mensagemErro }
            };
        }

        /// <summary>
        /// Cria a requisição de cobrança para o Itaú.
        /// </summary>
        private Enterprise.UseCases.PixAPrazo.Contratos.Api.PixApiCobrancaComVencimentoRequest _CriarCobrancaQrCodeComVencimento(PixAPrazoInput dadosEventoCobrancaPix)
        {
            // The document type is inferred from length: 11 characters is sent as CPF, and any
            // other length, for example 14 digits, is sent as CNPJ. A null CPFCNPJCliente throws
            // here, before the bank call.
            var isCpf = dadosEventoCobrancaPix.CPFCNPJCliente.Length == 11;
            // The amount is formatted with two decimals and a dot in the invariant culture
            // whatever the server culture is, so 1234.5 becomes "1234.50". ValidadeAposVencimento
            // is sent as 0.
            var request = new Enterprise.UseCases.PixAPrazo.Contratos.Api.PixApiCobrancaComVencimentoRequest()
            {
                Calendario = new Enterprise.UseCases.PixAPrazo.Contratos.Api.PixCalendario()
                {
                    DataDeVencimento = dadosEventoCobrancaPix.DataVencimento,
                    ValidadeAposVencimento = 0
                },
                Devedor = new Enterprise.UseCases.PixAPrazo.Contratos.Api.PixDevedor()
                {
                    Cpf = isCpf ? dadosEventoCobrancaPix.CPFCNPJCliente : null,
                    Cnpj = !isCpf ? dadosEventoCobrancaPix.CPFCNPJCliente : null,
                    Nome = dadosEventoCobrancaPix.NomeCliente
                },
                Valor = new Enterprise.UseCases.PixAPrazo.Contratos.Api.PixValor()
                {
                    Original = dadosEventoCobrancaPix.Valor.ToString("F2", System.Globalization.CultureInfo.InvariantCulture)
                },
                Chave = dadosEventoCobrancaPix.ChavePIXRecebedor
            };

            return request;
        }

        /// <summary>
        /// Gera o QR Code a partir de um payload gerado.
        /// </summary>
        /// <param name="nomeImage">Nome da imagem.</param>
        /// <param name="response">Response do itaú.</param>
        private byte[] _GerarQrCode(string nomeImage, Enterprise.UseCases.PixAPrazo.Contratos.Api.PixApiCobrancaComVencimentoResponse response)
        {
            // Encodes the copy-and-paste payload with QRCoder at error-correction level Q and
            // renders it as PNG at 20 pixels per module, quiet zone included.
            using (var qrGenerator = new QRCoder.QRCodeGenerator())
            {
                var qrCodeData = qrGenerator.CreateQrCode(response.PixCopiaECola, QRCoder.QRCodeGenerator.ECCLevel.Q);
                var qrCode = new QRCoder.PngByteQRCode(qrCodeData);
                byte[] byteQrCode = qrCode.GetGraphic(20, true);
                return byteQrCode;
            }
        }

        /// <summary>
        /// Anexa o qr code em anexo para o pedido
        /// </summary>
        /// <param name="qrCodeCaminhoArquivoDisco">Caminho do arquivo do QR Code</param>
        /// <param name="dadosEvento">Dados do evento</param>
        /// <param name="dbContext">Contexto do banco de dados</param>
        /// <param name="transactionContext">Contexto da transação</param>
        /// <param name="anexarDocumento">Serviço de anexar documento</param>
        /// <returns>Resultado da operação</returns>
        private ResultadoOperacao<Enterprise.UseCases.Anexo.AnexarDocumentoOutput> _AnexarQrCode(string qrCodeCaminhoArquivoDisco, PixAPrazoInput dadosEvento, Enterprise.DB.EnterpriseDBContext dbContext, Enterprise.DB.TransactionContext.ITransactionContext transactionContext, Enterprise.UseCases.Anexo.IAnexarDocumento anexarDocumento)
        {
            // Starts as an ERRO result, so the missing-file case returns it with only the E000C
            // message filled in.
            var resultado = new ResultadoOperacao<Enterprise.UseCases.Anexo.AnexarDocumentoOutput>
            {
                Status = StatusOperacao.ERRO,
                Resultado = null,
                Erro = null
            };

            if (System.IO.File.Exists(qrCodeCaminhoArquivoDisco))
            {
                // The attachment name follows PIXAPRAZO{order}-{installment}.png, so order 123
                // with installment 2 gives "PIXAPRAZO123-2.png". The document is linked to the
                // receivable oid, not to the order.
                return anexarDocumento.Executar(new Enterprise.UseCases.Anexo.AnexarDocumentoInput()
                {
                    NomeAnexo = $"PIXAPRAZO{dadosEvento.NumeroPedido}-{dadosEvento.IDParcela}.png",
                    NomeArquivoDisco = qrCodeCaminhoArquivoDisco,
                    Data = DateTime.Now,
                    EntidadeOid = dadosEvento.OIDContaAReceber
                }, dbContext, transactionContext);
            }
            else
            {
                resultado.Erro = new ErroSistema
                {
                    CodigoErro = "E000C",
                    Mensagem = $"Arquivo de QR Code não encontrado para o caminho informado [{qrCodeCaminhoArquivoDisco}]."
                };
            }

            return resultado;
        }

        public String obterNumeroPedido(String texto)
        {
            return string.Empty;
        }

        public string substituirVariaveisEmail(string texto, PixAPrazoInput dadosEventoCobrancaPix, Enterprise.DB.EnterpriseDBContext dbContext)
        {
            // Null or empty templates are returned unchanged, with no database read.
            if (string.IsNullOrEmpty(texto))
            {
                return texto;
            }

            // The order and the branch may both be missing. The company name then reaches the mask
            // substitution as null.
            var pedido = _ObterPedido((dadosEventoCobrancaPix.NumeroPedido, dbContext));
            var filial = _ObterFilialPorCodigo((pedido?.CodigoFilial, dbContext));
            return PixPrazoMascaras.Substituir(
                texto,
                new PixPrazoMascarasDados
                {
                    NomeCliente = dadosEventoCobrancaPix.NomeCliente,
                    NumeroPedido = dadosEventoCobrancaPix.NumeroPedido,
                    Valor = dadosEventoCobrancaPix.Valor,
                    DataVencimento = PixPrazoMascaras.ConverterDataVencimento(dadosEventoCobrancaPix.DataVencimento),
                    NomeEmpresa = filial?.Nome
                });
        }

        /// <summary>
        /// Salva o QR Code em um arquivo temporário
        /// </summary>
        private string _SalvarQrCodeTemp(byte[] bytes, string txid, string nomeImagem)
        {
            // mais seguro e organizado que salvar na raiz do sistema
            var caminho = System.IO.Path.Combine(System.IO.Path.GetTempPath(), nomeImagem);
            // The file name embeds the integration id, so each charge gets its own temp file. A
            // repeated run for the same id overwrites it.
            System.IO.File.WriteAllBytes(caminho, bytes);
            return caminho;
        }

        /// <summary>
        /// Monta e envia o e-mail da cobranca PIX a Prazo
        /// </summary>
        private ResultadoOperacao<Enterprise.UseCases.Contratos.AdiconarEventoSucessoOutput> _EnviarEmail(string pixCopiaCola, string nomeArquivoQrCodeDisco, string qrCodeBase64, PixAPrazoInput dadosEvento,
            Enterprise.DB.EnterpriseDBContext dbContext,
            Enterprise.DB.TransactionContext.ITransactionContext transactionContext,
            IRegistrarEnvioEmailMicroKafka registrarEnvioEmailMicroKafka,
            Enterprise.Web.UsuarioLogado usuario)
        {
            // The order must exist, because its CodigoFilial selects every e-mail parameter below.
            // A missing order, or a parameter read that reports an error, throws here, and
            // _Iniciar records that as an e-mail failure.
            var pedido = _ObterPedido((dadosEvento.NumeroPedido, dbContext));
            var paramEmailDestino = _ObterValorParametroCodigoFilial(("EMAIL_ORC_ENDERECO_DESTINATARIO_COM_COPIA", pedido.CodigoFilial, dbContext));
            var paramEmailEnvio = _ObterValorParametroCodigoFilial(("EMAIL_ORC_ENDERECO_REMETENTE", pedido.CodigoFilial, dbContext));
            var paramEmailDestinoCopiaOculta = _ObterValorParametroCodigoFilial(("EMAIL_ORC_ENDERECO_DESTINATARIO_COM_COPIA_OCULTA", pedido.CodigoFilial, dbContext));
            var paramAssunto = _ObterValorParametroCodigoFilial(("EMAIL_PIX_PRAZO_PADRAO_ASSUNTO", pedido.CodigoFilial, dbContext));
            var paramMensagem = _ObterValorParametroCodigoFilial(("EMAIL_PIX_PRAZO_PADRAO_MENSAGEM", pedido.CodigoFilial, dbContext));
            var paramEmailSmtp = _ObterValorParametroCodigoFilial((Utils.Parametros.NucleoComum.Filial.EMAIL_ORC_SERVIDOR_SMTP, pedido.CodigoFilial, dbContext));
            var paramEmailPorta = _ObterValorParametroCodigoFilial((Utils.Parametros.NucleoComum.Filial.PORTA_COMUNICACAO_ENVIO_EMAIL, pedido.CodigoFilial, dbContext));
            var paramEmailUsuarioRemetente = _ObterValorParametroCodigoFilial(("EMAIL_USUARIO_REMETENTE", pedido.CodigoFilial, dbContext));
            var paramEmailSenhaRemetente = _ObterValorParametroCodigoFilial(("EMAIL_SENHA_REMETENTE", pedido.CodigoFilial, dbContext));

            // Masks in the subject and body templates are replaced with customer, order, amount,
            // due date and company data before use.
            paramAssunto = substituirVariaveisEmail(paramAssunto, dadosEvento, dbContext);
            paramMensagem = substituirVariaveisEmail(paramMensagem, dadosEvento, dbContext);

            // One content id is passed both to the body formatter and to the inline image entry,
            // tying the HTML body to the embedded QR image.
            var qrCodeContentId = $"qrcode-pix-prazo-{dadosEvento.IDIntegracao}";

            Func<string> corpoMensagemEmail = () => EmailPixPrazoHtmlFormatter.MontarCorpoMensagem(
                paramMensagem,
                pixCopiaCola,
                qrCodeContentId);

            // Recipients come from the event. CC and BCC each hold at most one address and are
            // empty lists when their parameter is blank. A blank subject falls back to "Cobrança
            // Pix". Convert.ToInt32 gives port 0 for a blank value and throws FormatException for
            // non-numeric text. The same base64 PNG is sent both as a regular attachment and as
            // the inline image. OidUsuario and OidEmpresa must have values here.
            var resultadoEmail = new Enterprise.UseCases.Evento.AdicionarEventoEmail().Executar(new Enterprise.UseCases.Contratos.EventoEmailInput
            {
                Remetente = paramEmailEnvio,
                Destinatarios = dadosEvento.Emails.ToList(),
                DestinatariosEmCopia = !string.IsNullOrEmpty(paramEmailDestino) ? new List<string> { paramEmailDestino } : new List<string>(),
                DestinatariosEmCopiaOculta = !string.IsNullOrEmpty(paramEmailDestinoCopiaOculta) ? new List<string> { paramEmailDestinoCopiaOculta } : new List<string>(),
                Assunto = string.IsNullOrWhiteSpace(paramAssunto) ? "Cobrança Pix" : paramAssunto,
                CorpoMensagem = corpoMensagemEmail(),
                CorpoMensagemEmHtml = true,
                Anexos = new List<Enterprise.UseCases.Contratos.AnexoEmailInput>
                {
                    new Enterprise.UseCases.Contratos.AnexoEmailInput
                    {
                        Anexo = qrCodeBase64,
                        NomeArquivo = nomeArquivoQrCodeDisco,
                    }
                },
                ImagensInline = new List<Enterprise.UseCases.Contratos.ImagemInlineEmailInput>
                {
                    new Enterprise.UseCases.Contratos.ImagemInlineEmailInput
                    {
                        Imagem = qrCodeBase64,
                        NomeArquivo = nomeArquivoQrCodeDisco,
                        ContentId = qrCodeContentId
                    }
                },
                Autenticar = true,
                TipoEmail = string.Empty,
                IdentificadorTipoEmail = 0,
                SSLTLS = true,
                ServidorSMTP = paramEmailSmtp,
                PortaSMTP = !string.IsNullOrEmpty(paramEmailPorta) ? System.Convert.ToInt32(paramEmailPorta) : 0,
                Usuario = paramEmailUsuarioRemetente,
                Senha = paramEmailSenhaRemetente,
                OidUsuario = usuario.OidUsuario.Value,
                OidEmpresa = usuario.OidEmpresa.Value
            }, dbContext, transactionContext, registrarEnvioEmailMicroKafka);

            return resultadoEmail;
        }

        /// <summary>
        /// Atualiza o registro da cobranca pix a prazo
        /// </summary>
        private ResultadoOperacao<Enterprise.UseCases.PixAPrazo.Contratos.AtualizarPixAPrazoOutput> _AtualizarCobrancaPixAPrazo(PixAPrazoInput dadosEventoCobrancaPix, bool statusGeracaoQrCode, string retornoRequisicao, string urlIntegracao, Enterprise.DB.EnterpriseDBContext dbContext, Enterprise.DB.TransactionContext.ITransactionContext transactionContext, string resultadoPorCanal = null)
        {
            // Example: false gives PIX_GERADO_FALHA with the "não foi possível" text and the PUT
            // URL built from urlIntegracao and the integration id. A non-blank resultadoPorCanal
            // replaces that text entirely, and only the success path in _Iniciar passes one.
            var status = statusGeracaoQrCode ? STATUS_PIX_GERADO_SUCESSO : STATUS_PIX_GERADO_FALHA;
            var observacao = statusGeracaoQrCode ? $"QR Code gerado com sucesso. URL: [put] {urlIntegracao}/cobv/{dadosEventoCobrancaPix.IDIntegracao}" : $"Não foi possível gerar o QR Code. URL: [put] {urlIntegracao}/cobv/{dadosEventoCobrancaPix.IDIntegracao}";
            if (!string.IsNullOrWhiteSpace(resultadoPorCanal))
            {
                observacao = resultadoPorCanal;
            }
            // The charge is read only for its owner oid, which becomes the user on the status
            // update.
            var cobranca = _ObterCobranca((dadosEventoCobrancaPix.IDIntegracao, dbContext));

            var atualizarCobrancaPixPrazo = new Enterprise.UseCases.PixAPrazo.AtualizarPixAPrazoeHistorico();
            var resultadoAtualizarCobranca = atualizarCobrancaPixPrazo.Executar(dadosEventoCobrancaPix.IDIntegracao, new Enterprise.UseCases.PixAPrazo.Contratos.AtualizarPixAPrazoeHistoricoInput
                {
                    Status = status,
                    Observacao = observacao,
                    RetornoRequisicao = retornoRequisicao,
                    PayloadWebhook = string.Empty
                },
                new Enterprise.Web.UsuarioLogado { OidUsuario = cobranca.OidUsuario },
                dbContext,
                transactionContext);

            return resultadoAtualizarCobranca;
        }

        /// <summary>
        /// Monta e envia a mensagem do WhatsApp com o PIX para o cliente do pedido.
        /// </summary>
        private ResultadoOperacao<EnviarWhatsappPixAPrazoOutput> _EnviarWhatsapp(
            string pixCopiaECola,
            PixAPrazoInput dadosEvento,
            Enterprise.DB.EnterpriseDBContext dbContext,
            Enterprise.Web.UsuarioLogado usuario)
        {
            // Every failure comes back as a result instead of an exception. Missing records give
            // E000A, and thrown exceptions are converted by ObterResultadoOperacaoParaExcecao, so
            // _Iniciar can still weigh the e-mail outcome.
            try
            {
                var pedido = _ObterPedido((dadosEvento.NumeroPedido, dbContext));
                var pedidoVenda = _ObterPedidoVenda((dadosEvento.NumeroPedido, dbContext));

                if (pedido == null)
                {
                    return new ResultadoOperacao<EnviarWhatsappPixAPrazoOutput>
                    {
                        Status = StatusOperacao.ERRO,
                        Erro = new ErroSistema
                        {
                            CodigoErro = "E000A",
                            Mensagem = $"Pedido [{dadosEvento.NumeroPedido}] nao encontrado para envio do WhatsApp."
                        }
                    };
                }

                // Both records are required: the forecast record supplies the branch code and the
                // sales order supplies the customer oid.
                if (pedidoVenda == null)
                {
                    return new ResultadoOperacao<EnviarWhatsappPixAPrazoOutput>
                    {
                        Status = StatusOperacao.ERRO,
                        Erro = new ErroSistema
                        {
                            CodigoErro = "E000A",
                            Mensagem = $"Pedido [{dadosEvento.NumeroPedido}] nao encontrado em PEDICLICAD para envio do WhatsApp."
                        }
                    };
                }

                // WhatsApp reuses the branch's e-mail body template parameter. The text is passed
                // without mask replacement, together with the data fields the masks draw on.
                var paramMensagem = _ObterValorParametroCodigoFilial(("EMAIL_PIX_PRAZO_PADRAO_MENSAGEM", pedido.CodigoFilial, dbContext));
                var dataVencimento = PixPrazoMascaras.ConverterDataVencimento(dadosEvento.DataVencimento);
                var filial = _ObterFilialPorCodigo((pedido.CodigoFilial, dbContext));

                var inputWhatsapp = new EnviarWhatsappPixAPrazoInput
                {
                    NumeroPedido = dadosEvento.NumeroPedido,
                    OidItemCliente = pedidoVenda.ClienteOid,
                    NomeCliente = dadosEvento.NomeCliente,
                    DataVencimento = dataVencimento,
                    Valor = dadosEvento.Valor,
                    NomeEmpresa = filial?.Nome,
                    PixCopiaECola = pixCopiaECola,
                    TextoMensagem = paramMensagem,
                    CodigoFilial = pedido.CodigoFilial
                };

                return new EnviarWhatsappPixAPrazo().Executar(inputWhatsapp, dbContext);
            }
            catch (Exception ex)
            {
                return Enterprise.Utils.ObterResultadoOperacaoParaExcecao<EnviarWhatsappPixAPrazoOutput>.Obter(ex);
            }
        }
        /// <summary>
        /// Records the WhatsApp send in the order history under the charge owner. A yyyy-MM-dd due
        /// date is shown as dd/MM/yyyy, and 1234.5 is shown as "1.234,50" in the pt-BR culture. A
        /// due date in any other form is shown unchanged instead of failing.
        /// </summary>
        private ResultadoOperacao<Enterprise.Models.HistoricoPedido> _AdicionarHistoricoPedidoWhatsapp(
            PixAPrazoInput dadosEvento,
            EnviarWhatsappPixAPrazoOutput dadosEnvio,
            Enterprise.DB.EnterpriseDBContext dbContext)
        {
            var cobranca = _ObterCobranca((dadosEvento.IDIntegracao, dbContext));
            var valorTexto = dadosEvento.Valor.ToString("N2", new System.Globalization.CultureInfo("pt-BR"));

            var dataFormatada = System.DateTime.TryParseExact(
                dadosEvento.DataVencimento,
                "yyyy-MM-dd",
                System.Globalization.CultureInfo.InvariantCulture,
                System.Globalization.DateTimeStyles.None,
                out var dataConvertida)
                ? dataConvertida.ToString("dd/MM/yyyy", System.Globalization.CultureInfo.InvariantCulture)
                : dadosEvento.DataVencimento;

            var observacao = $"Enviado via WhatsApp cobrança PIX a Prazo. Vencimento: {dataFormatada}," +
                             $" Valor: R$ {valorTexto}, Número: [{dadosEnvio.Telefone}]" +
                             $" - Versão: {Enterprise.Utils.ObterVersao._()} - Sistema do usuário.";

            return new Enterprise.UseCases.HistoricoPedido.GerarHistoricoPedido().Executar(
                new Enterprise.UseCases.HistoricoPedido.GerarHistoricoPedidoInput
                {
                    NumeroPedido = dadosEvento.NumeroPedido,
                    Historico = observacao,
                    OidUsuario = cobranca.OidUsuario,
                    DbContext = dbContext
                });
        }

        /// <summary>
        /// Adiciona no historico o envio da cobranca PIX a Prazo.
        /// </summary>
        private ResultadoOperacao<Enterprise.Models.HistoricoPedido> _AdicionarHistoricoPedido(PixAPrazoInput dadosEventoCobrancaPix, string pixCopiaECola, Enterprise.DB.EnterpriseDBContext dbContext)
        {
            // Writes the e-mail history entry under the charge owner. The owner's branch oid
            // selects the API URL parameter used in the text.
            var cobranca = _ObterCobranca((dadosEventoCobrancaPix.IDIntegracao, dbContext));
            var usuarioLogado = _ObterUsuarioPorOid((cobranca.OidUsuario, dbContext));

            var historico = _ObterObservacaoHistoricoPedido(dadosEventoCobrancaPix, pixCopiaECola, usuarioLogado, dbContext);
            return new Enterprise.UseCases.HistoricoPedido.GerarHistoricoPedido().Executar(new Enterprise.UseCases.HistoricoPedido.GerarHistoricoPedidoInput
            {
                NumeroPedido = dadosEventoCobrancaPix.NumeroPedido,
                Historico = historico,
                OidUsuario = cobranca.OidUsuario,
                DbContext = dbContext
            });
        }

        /// <summary>
        /// Retorna a observação a ser registrada no histórico 
        /// </summary>
        private string _ObterObservacaoHistoricoPedido(PixAPrazoInput dadosEventoCobrancaPix, string pixCopiaECola, Enterprise.Web.UsuarioLogado usuario, Enterprise.DB.EnterpriseDBContext dbContext)
        {
            // Example: 1234.5 is formatted as currency in pt-BR, giving "R$ 1.234,50". Unlike the
            // WhatsApp entry, the due date is parsed with ParseExact, so a value not in yyyy-MM-dd
            // throws FormatException, which propagates out of _Iniciar into Executar's rollback. A
            // user without a branch oid uses 0 as the parameter item.
            var observacao = string.Empty;
            var versao = Enterprise.Utils.ObterVersao._();
            var paramUrlApiEnterprise = _ObterValorParametro((Utils.Parametros.NucleoComum.Filial.WEBSERVICE_URL_API_ENTERPRISE, usuario.OidFilial ?? 0, dbContext));
            var paramUrlIntegracao = _ObterValorParametro(("URL_INTEGRACAO_PIX_PRAZO", dadosEventoCobrancaPix.OIDBanco, dbContext));
            var valor = dadosEventoCobrancaPix.Valor.ToString("C", new System.Globalization.CultureInfo("pt-BR"));
            var vencimento = DateTime.ParseExact(dadosEventoCobrancaPix.DataVencimento, "yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture);
            observacao = $"Enviado email cobrança PIX a Prazo, Vencimento: {vencimento.ToString("dd/MM/yyyy")}," +
                 $" Valor: {valor} - Versão: {versao} - POST {paramUrlApiEnterprise}/eventos/faturamento/cobrancapixaprazo";

            return observacao;
        }

        #endregion Execução Principal



        /// <summary>
        /// Formats one channel line. Sent with destination "D" gives "Canal WHATSAPP: sucesso para
        /// [D]." and sent without a destination gives "Canal E-MAIL: sucesso.". Failed with a null
        /// error gives "Canal E-MAIL: falha -", because TrimEnd drops the trailing space.
        /// </summary>
        internal static string _MontarResultadoCanal(string canal, bool enviado, string erro, string destino = null)
        {
            if (enviado)
            {
                return string.IsNullOrWhiteSpace(destino)
                    ? $"Canal {canal}: sucesso."
                    : $"Canal {canal}: sucesso para [{destino}].";
            }

            return $"Canal {canal}: falha - {erro}".TrimEnd();
        }
    }
}
