/*
 * Dispatches pending messaging control records over e-mail or WhatsApp and writes each outcome
 * back to the record. Executar checks its two contexts, reads the database clock once, then passes
 * each pending item to _ProcessarItem. That method skips items inside their silence window,
 * rebuilds payloads for manual reprocessing, calls the channel delegate, and hands the result to
 * _ConsolidarResultadoCanal or an error recorder. Every status change goes through
 * _AtualizarControleMensageria, which opens its own transaction on the shared context, re-reads
 * the row under an update lock, refuses status regressions and appends a history row. After the
 * loop a WhatsApp delivery/read check runs, and the per-item results are counted into the output.
 */
using Enterprise.DB;
using Enterprise.DB.TransactionContext;
using Enterprise.Models;
using Enterprise.UseCases.Contratos;
using Enterprise.UseCases.Evento;
using Enterprise.UseCases.MuWhatsapp;
using Enterprise.UseCases.MuWhatsapp.Telemetria;
using Enterprise.UseCases.MuWhatsapp.Contratos;
using Enterprise.UseCases.MuWhatsapp.EndPoints;
using Enterprise.UseCases.MuWhatsapp.EndPoints.Contratos;
using Enterprise.UseCases.Mensageria.EventoMensageria;
using Enterprise.Utils;
using Enterprise.Validacoes;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using Newtonsoft.Json;
using System.Text;

namespace Enterprise.UseCases.Mensageria;

public partial class DispararMensageria
{
    /// <summary>
    /// Status values stored on the control record and its history rows. REPROCESSAR marks a manual
    /// reprocessing request, which is the only status that triggers channel validation and payload
    /// rebuilding in _ProcessarItem.
    /// </summary>
    private const string _STATUS_EM_FILA = "EM_FILA";
    private const string _STATUS_REPROCESSAR = "REPROCESSAR";
    private const string _STATUS_ENFILEIRADO = "ENFILEIRADO";
    private const string _STATUS_ENVIADO = "ENVIADO";
    private const string _STATUS_ERRO_CADASTRO = "ERRO_CADASTRO";
    private const string _STATUS_ERRO_APLICACAO = "ERRO_APLICACAO";
    private const string _STATUS_ERRO_ENVIO_MENSAGEM = "ERRO_ENVIO_MENSAGEM";
    /// <summary>
    /// Observation written when a failure is retried: the status is left unchanged and only the
    /// attempt is counted.
    /// </summary>
    private const string _OBSERVACAO_REENVIO_INTELIGENTE = "Reenvio inteligente";
    /// <summary>
    /// Length limit applied through FormatarTexto.TruncarTexto to observations and item messages.
    /// The channel success observations use 254 instead.
    /// </summary>
    private const int _TAMANHO_MAXIMO_OBSERVACAO = 500;
    /// <summary>
    /// Compared against the record's Canal after it is trimmed and upper-cased, so a stored value
    /// of " email" also selects this channel.
    /// </summary>
    private const string _CANAL_EMAIL = "EMAIL";
    private const string _CANAL_WHATSAPP = "WHATSAPP";

    /// <summary>
    /// Channel senders are held as replaceable delegates. The constructor points them at
    /// _DispararEmail, _DispararWhatsapp and a VerificarLeiturasWhatsappMensageria run. Assigning a
    /// property swaps that behaviour without changing the dispatch loop.
    /// </summary>
    public Func<EventoEmailInput, EnterpriseDBContext, DispararMensageriaCanalResultado> DispararEmailFn { get; set; }
    public Func<EventoWhatsappInput, EnterpriseDBContext, DispararMensageriaCanalResultado> DispararWhatsappFn { get; set; }
    public Action<EnterpriseDBContext, ITransactionContext> VerificarStatusWhatsappFn { get; set; }

    public DispararMensageria()
    {
        DispararEmailFn = _DispararEmail;
        DispararWhatsappFn = _DispararWhatsapp;
        // The read check is called with null as its third argument, once per Executar call, after
        // all items are handled.
        VerificarStatusWhatsappFn = (db, tx) => new VerificarLeiturasWhatsappMensageria().Executar(db, tx, null);
    }

    /// <summary>
    /// Returns a validation error when either context is null. Any exception that escapes the run
    /// becomes a failed ResultadoOperacao through ObterResultadoOperacaoParaExcecao instead of
    /// propagating. This includes a failure while recording an item error outside _ProcessarItem's
    /// own handler.
    /// </summary>
    public ResultadoOperacao<DispararMensageriaOutput> Executar(EnterpriseDBContext dbContext, ITransactionContext transactionContext)
    {
        try
        {
            ResultadoValidacao<object> resultadoValidacao = _ExecutarValidacoes(dbContext, transactionContext);

            if (!resultadoValidacao.DadosValidos)
            {
                return EventoMensageriaUtils.ErroValidacao<DispararMensageriaOutput>(resultadoValidacao.Mensagem);
            }

            // Only reached when both contexts exist, so the methods below use them without null
            // checks.
            return _ContinuarAposValidacao(dbContext, transactionContext);
        }
        catch (Exception ex)
        {
            return ObterResultadoOperacaoParaExcecao<DispararMensageriaOutput>.Obter(ex);
        }
    }

    /// <summary>
    /// Both checks run on every call. When both contexts are null, the DBContext message wins
    /// because it is tested first.
    /// </summary>
    public ResultadoValidacao<object> _ExecutarValidacoes(EnterpriseDBContext dbContext, ITransactionContext transactionContext)
    {
        return new ResultadoValidacao<object>
        {
            DadosValidos = dbContext != null && transactionContext != null,
            Mensagem = dbContext == null ? "Não foi possível obter o DBContext."
                : transactionContext == null ? "Não foi possível obter o TransactionContext." : null
        };
    }

    public ResultadoOperacao<DispararMensageriaOutput> _ContinuarAposValidacao(EnterpriseDBContext dbContext, ITransactionContext transactionContext)
    {
        // Read once before the loop, so every item's silence window is judged against the same
        // database time, however long the run takes.
        DateTime dataHoraAtualBD = new ObterDataHoraBD().Executar(dbContext);
        List<ControleMensageriaPendente> pendencias = _ObterPendencias(dbContext);
        List<DispararMensageriaItemOutput> resultados = new List<DispararMensageriaItemOutput>();

        foreach (ControleMensageriaPendente pendencia in pendencias)
        {
            DispararMensageriaItemOutput itemResultado = _ProcessarItem(pendencia, dataHoraAtualBD, dbContext, transactionContext);
            resultados.Add(itemResultado);
        }

        // Runs after the loop even when no pending item was found, and regardless of how many
        // items failed.
        _VerificarStatusWhatsappAposDisparo(dbContext, transactionContext);

        // Example: 5 pending items, one silenced, two sent, one final error and one retried give
        // TotalItensEncontrados 5, ItensProcessados 4, ItensComSucesso 2, ItensComErro 1,
        // ItensEmReenvioInteligente 1 and ItensIgnoradosJanelaSilencio 1. Each item output sets at
        // most one of these flags.
        return new ResultadoOperacao<DispararMensageriaOutput>
        {
            Status = StatusOperacao.SUCESSO,
            Resultado = new DispararMensageriaOutput
            {
                TotalItensEncontrados = pendencias.Count,
                ItensProcessados = resultados.Count(r => !r.IgnoradoJanelaSilencio),
                ItensComSucesso = resultados.Count(r => r.Sucesso),
                ItensComErro = resultados.Count(r => r.Erro),
                ItensEmReenvioInteligente = resultados.Count(r => r.ReenvioInteligente),
                ItensIgnoradosJanelaSilencio = resultados.Count(r => r.IgnoradoJanelaSilencio),
                Resultados = resultados
            }
        };
    }

    /// <summary>
    /// A failure here is only written to the console, so a broken status check never turns a
    /// completed dispatch into an error result.
    /// </summary>
    private void _VerificarStatusWhatsappAposDisparo(EnterpriseDBContext dbContext, ITransactionContext transactionContext)
    {
        try
        {
            VerificarStatusWhatsappFn?.Invoke(dbContext, transactionContext);
        }
        catch (Exception e)
        {
            Console.WriteLine("Falha ao verificar status de entrega/leitura do WhatsApp apos o disparo: " + e.Message);
        }
    }

    /// <summary>
    /// Order of decisions for one item: missing event, silence window, manual reprocessing checks,
    /// channel branch, and finally the exception handlers. Each path returns one output and, except
    /// for the silence skip, records the outcome on the control record.
    /// </summary>
    private DispararMensageriaItemOutput _ProcessarItem(ControleMensageriaPendente pendencia, DateTime dataHoraAtualBD, EnterpriseDBContext dbContext, ITransactionContext transactionContext)
    {
        // Items without a linked event become ERRO_APLICACAO before the silence check. This call
        // sits outside the try block, so a failure while recording it escapes to Executar and
        // stops the remaining items.
        if (!pendencia.EventoEncontrado || !pendencia.IdEvento.HasValue)
        {
            return _RegistrarErroAplicacao(pendencia, "Evento de mensageria associado não encontrado.", dbContext, transactionContext);
        }

        // Silenced items are left exactly as they were: no status change, no attempt counted and
        // no history row.
        if (_EstaDentroJanelaSilencio(dataHoraAtualBD, pendencia.HoraSilencioInicio, pendencia.HoraSilencioFim))
        {
            return new DispararMensageriaItemOutput
            {
                IdControleMensageria = pendencia.Id,
                Canal = pendencia.Canal,
                StatusAnterior = pendencia.Status,
                StatusAtual = pendencia.Status,
                IgnoradoJanelaSilencio = true,
                Mensagem = "Registro não processado porque o evento está dentro da janela de silêncio."
            };
        }

        try
        {
            // Normalised once so the reprocessing checks and both channel branches compare the
            // same upper-case value. A null Canal becomes an empty string.
            string canal = (pendencia.Canal ?? string.Empty).Trim().ToUpperInvariant();
            // Only records whose status is REPROCESSAR, in any letter case, get channel validation
            // and payload reconstruction. Every other status goes straight to the channel branches
            // with its stored payload.
            bool ehReprocessamentoManual = string.Equals(pendencia.Status, _STATUS_REPROCESSAR, StringComparison.OrdinalIgnoreCase);

            if (ehReprocessamentoManual && !_CanalSuportado(canal))
            {
                return _RegistrarErroCadastro(
                    pendencia,
                    $"Registro de mensageria [{pendencia.Id}] não pode ser reprocessado porque não possui canal válido para envio.",
                    dbContext,
                    transactionContext
                );
            }

            // The payload is rebuilt from the stored input item when it is blank, malformed or
            // missing required fields. The rebuilt payload is saved in its own transaction before
            // sending, so it stays stored even if the send later fails.
            if (ehReprocessamentoManual && _PayloadPrecisaReconstrucao(canal, pendencia.PayloadEnvio))
            {
                ResultadoOperacao<string> resultadoReconstrucaoPayload = new EnfileirarMensagens().ReconstruirPayloadParaReprocessamento(
                    pendencia.Id,
                    pendencia.IdEvento!.Value,
                    pendencia.OidUsuario,
                    canal,
                    pendencia.PayloadEntradaItem,
                    dbContext
                );

                if (resultadoReconstrucaoPayload.Status != StatusOperacao.SUCESSO)
                {
                    string mensagemErro = resultadoReconstrucaoPayload.Erro?.Mensagem ?? "Não foi possível reconstruir o payload para reprocessamento.";

                    // Error code E0000 from the reconstruction is recorded as ERRO_APLICACAO. Any
                    // other code, or a missing error object, is recorded as ERRO_CADASTRO. Neither
                    // path counts an attempt.
                    return resultadoReconstrucaoPayload.Erro?.CodigoErro == "E0000"
                        ? _RegistrarErroAplicacao(pendencia, mensagemErro, dbContext, transactionContext)
                        : _RegistrarErroCadastro(pendencia, mensagemErro, dbContext, transactionContext);
                }

                pendencia.PayloadEnvio = resultadoReconstrucaoPayload.Resultado;
                _AtualizarPayloadEnvio(pendencia.Id, pendencia.PayloadEnvio, dbContext, transactionContext);
            }

            if (canal == _CANAL_EMAIL)
            {
                // A blank payload deserialises to null and is reported as invalid. Malformed JSON
                // throws and is handled by the JsonException catch below.
                EventoEmailInput? eventoEmailInput = JsonConvert.DeserializeObject<EventoEmailInput>(pendencia.PayloadEnvio ?? string.Empty);

                if (eventoEmailInput == null)
                {
                    return _RegistrarErroAplicacao(pendencia, "Payload de e-mail inválido para processamento.", dbContext, transactionContext);
                }

                // The e-mail is tagged with type MENSAGERIA and the control record id as its
                // identifier before it goes to DispararEmailFn, overriding whatever the payload
                // carried.
                eventoEmailInput.TipoEmail = Enterprise.TipoEmail.MENSAGERIA.ToString();
                eventoEmailInput.IdentificadorTipoEmail = pendencia.Id;
                DispararMensageriaCanalResultado resultadoEmailCanal = DispararEmailFn(eventoEmailInput, dbContext);
                return _ConsolidarResultadoCanal(pendencia, resultadoEmailCanal, dbContext, transactionContext);
            }

            if (canal == _CANAL_WHATSAPP)
            {
                EventoWhatsappInput? eventoWhatsappInput = JsonConvert.DeserializeObject<EventoWhatsappInput>(pendencia.PayloadEnvio ?? string.Empty);

                if (eventoWhatsappInput == null)
                {
                    return _RegistrarErroAplicacao(pendencia, "Payload de whatsapp inválido para processamento.", dbContext, transactionContext);
                }

                // The WhatsApp payload is passed on unchanged. Session choice and message
                // formatting happen inside the delegate.
                DispararMensageriaCanalResultado resultadoWhatsappCanal = DispararWhatsappFn(eventoWhatsappInput, dbContext);
                return _ConsolidarResultadoCanal(pendencia, resultadoWhatsappCanal, dbContext, transactionContext);
            }

            // Reached for channels other than EMAIL and WHATSAPP only when the status is not
            // REPROCESSAR. An unsupported channel in REPROCESSAR was already rejected as
            // ERRO_CADASTRO.
            return _RegistrarErroAplicacao(pendencia, "Canal [" + pendencia.Canal + "] não suportado para processamento.", dbContext, transactionContext);
        }
        catch (JsonException je)
        {
            // Deserialisation failures are recorded as application errors, which do not count an
            // attempt.
            return _RegistrarErroAplicacao(pendencia, "Falha ao desserializar o payload do canal [" + pendencia.Canal + "]: " + je.Message, dbContext, transactionContext);
        }
        catch (Exception ex)
        {
            // Worked example: MaximoTentativas 3 and Tentativas 1 leave 2, so a retryable message
            // keeps the item for resending. With Tentativas 2 only 1 remains and the item ends in
            // ERRO_ENVIO_MENSAGEM. A null MaximoTentativas gives 0 minus Tentativas, so the item
            // is never retried.
            int tentativasRestantes = (pendencia.MaximoTentativas ?? 0) - pendencia.Tentativas;

            string mensagem = ex.Message;

            // The retry passes a null status so the record keeps its current one. It also counts
            // the attempt, stores the raw exception message as the request return, and sets the
            // retry observation.
            if (tentativasRestantes > 1 && _FalhaPermiteReenvioInteligente(mensagem))
            {
                _AtualizarControleMensageria(
                    pendencia.Id,
                    pendencia.OidUsuario,
                    novoStatus: null,
                    retornoRequisicao: mensagem,
                    observacao: _OBSERVACAO_REENVIO_INTELIGENTE,
                    incrementarTentativas: true,
                    enviadoEm: null,
                    dbContext: dbContext,
                    transactionContext: transactionContext
                );

                return new DispararMensageriaItemOutput
                {
                    IdControleMensageria = pendencia.Id,
                    Canal = pendencia.Canal,
                    StatusAnterior = pendencia.Status,
                    StatusAtual = pendencia.Status,
                    ReenvioInteligente = true,
                    Mensagem = FormatarTexto.TruncarTexto("Reenvio inteligente: " + mensagem, _TAMANHO_MAXIMO_OBSERVACAO)
                };
            }

            // On final failure, the raw message is stored as JSON in RetornoRequisicao, and a
            // prefixed, truncated text is stored as the observation. An attempt is counted.
            _AtualizarControleMensageria(
                pendencia.Id,
                pendencia.OidUsuario,
                _STATUS_ERRO_ENVIO_MENSAGEM,
                JsonConvert.SerializeObject(new { mensagem }),
                FormatarTexto.TruncarTexto("Falha ao disparar mensageria: " + mensagem, _TAMANHO_MAXIMO_OBSERVACAO),
                incrementarTentativas: true,
                enviadoEm: null,
                dbContext: dbContext,
                transactionContext: transactionContext
            );

            return new DispararMensageriaItemOutput
            {
                IdControleMensageria = pendencia.Id,
                Canal = pendencia.Canal,
                StatusAnterior = pendencia.Status,
                StatusAtual = _STATUS_ERRO_ENVIO_MENSAGEM,
                Erro = true,
                Mensagem = mensagem
            };
        }
    }

    /// <summary>
    /// Turns a channel result into one of three outcomes: success with the channel's StatusSucesso,
    /// retry with unchanged status, or final ERRO_ENVIO_MENSAGEM. All three count an attempt. A
    /// null result is treated as a non-retryable failure with an empty request return.
    /// </summary>
    private DispararMensageriaItemOutput _ConsolidarResultadoCanal(ControleMensageriaPendente pendencia, DispararMensageriaCanalResultado resultadoCanal, EnterpriseDBContext dbContext, ITransactionContext transactionContext)
    {
        if (resultadoCanal == null)
        {
            resultadoCanal = new DispararMensageriaCanalResultado
            {
                Sucesso = false,
                Reprocessavel = false,
                RetornoRequisicao = string.Empty,
                Observacao = "Falha ao processar mensageria."
            };
        }

        if (resultadoCanal.Sucesso)
        {
            // A successful send also counts an attempt. The WhatsApp message id is passed through
            // and is stored only on the history row.
            _AtualizarControleMensageria(
                pendencia.Id,
                pendencia.OidUsuario,
                resultadoCanal.StatusSucesso,
                resultadoCanal.RetornoRequisicao,
                resultadoCanal.Observacao,
                incrementarTentativas: true,
                enviadoEm: resultadoCanal.EnviadoEm,
                dbContext,
                transactionContext,
                resultadoCanal.IdMensagemWhatsapp
            );

            return new DispararMensageriaItemOutput
            {
                IdControleMensageria = pendencia.Id,
                Canal = pendencia.Canal,
                StatusAnterior = pendencia.Status,
                StatusAtual = resultadoCanal.StatusSucesso,
                Sucesso = true,
                Mensagem = resultadoCanal.Observacao
            };
        }

        // Same rule as the exception path: a retry happens only when the channel marked the
        // failure reprocessable and more than one attempt remains.
        int tentativasRestantes = (pendencia.MaximoTentativas ?? 0) - pendencia.Tentativas;

        if (resultadoCanal.Reprocessavel && tentativasRestantes > 1)
        {
            _AtualizarControleMensageria(
                pendencia.Id,
                pendencia.OidUsuario,
                novoStatus: null,
                retornoRequisicao: _ObterRetornoRequisicaoReenvioInteligente(resultadoCanal),
                observacao: _OBSERVACAO_REENVIO_INTELIGENTE,
                incrementarTentativas: true,
                enviadoEm: null,
                dbContext: dbContext,
                transactionContext: transactionContext
            );

            return new DispararMensageriaItemOutput
            {
                IdControleMensageria = pendencia.Id,
                Canal = pendencia.Canal,
                StatusAnterior = pendencia.Status,
                StatusAtual = pendencia.Status,
                ReenvioInteligente = true,
                Mensagem = FormatarTexto.TruncarTexto("Reenvio inteligente: " + resultadoCanal.Observacao, _TAMANHO_MAXIMO_OBSERVACAO)
            };
        }

        _AtualizarControleMensageria(
            pendencia.Id,
            pendencia.OidUsuario,
            _STATUS_ERRO_ENVIO_MENSAGEM,
            resultadoCanal.RetornoRequisicao,
            resultadoCanal.Observacao,
            incrementarTentativas: true,
            enviadoEm: null,
            dbContext: dbContext,
            transactionContext: transactionContext
        );

        return new DispararMensageriaItemOutput
        {
            IdControleMensageria = pendencia.Id,
            Canal = pendencia.Canal,
            StatusAnterior = pendencia.Status,
            StatusAtual = _STATUS_ERRO_ENVIO_MENSAGEM,
            Erro = true,
            Mensagem = resultadoCanal.Observacao
        };
    }

    /// <summary>
    /// Prefers the observation text, then the request return, then an empty string, so a retried
    /// record's RetornoRequisicao holds a readable description of the failure.
    /// </summary>
    private static string _ObterRetornoRequisicaoReenvioInteligente(DispararMensageriaCanalResultado resultadoCanal)
    {
        if (!string.IsNullOrWhiteSpace(resultadoCanal?.Observacao))
        {
            return resultadoCanal.Observacao;
        }

        return resultadoCanal?.RetornoRequisicao ?? string.Empty;
    }

    private DispararMensageriaItemOutput _RegistrarErroAplicacao(
        ControleMensageriaPendente pendencia,
        string mensagem,
        EnterpriseDBContext dbContext,
        ITransactionContext transactionContext)
    {
        // Terminal application error without counting an attempt.
        return _RegistrarErroProcessamento(
            pendencia,
            mensagem,
            _STATUS_ERRO_APLICACAO,
            dbContext,
            transactionContext
        );
    }

    private DispararMensageriaItemOutput _RegistrarErroCadastro(
        ControleMensageriaPendente pendencia,
        string mensagem,
        EnterpriseDBContext dbContext,
        ITransactionContext transactionContext)
    {
        // Terminal ERRO_CADASTRO without counting an attempt. Used for invalid channels and most
        // payload reconstruction failures.
        return _RegistrarErroProcessamento(
            pendencia,
            mensagem,
            _STATUS_ERRO_CADASTRO,
            dbContext,
            transactionContext
        );
    }

    /// <summary>
    /// Writes a terminal error status but does not increment Tentativas. RetornoRequisicao receives
    /// the full message as {"mensagem": ...}, while the observation and the returned message are
    /// cut to 500 characters.
    /// </summary>
    private DispararMensageriaItemOutput _RegistrarErroProcessamento(
        ControleMensageriaPendente pendencia,
        string mensagem,
        string status,
        EnterpriseDBContext dbContext,
        ITransactionContext transactionContext)
    {
        string mensagemFinal = FormatarTexto.TruncarTexto(mensagem, _TAMANHO_MAXIMO_OBSERVACAO);

        _AtualizarControleMensageria(
            pendencia.Id,
            pendencia.OidUsuario,
            status,
            JsonConvert.SerializeObject(new { mensagem }),
            mensagemFinal,
            incrementarTentativas: false,
            enviadoEm: null,
            dbContext: dbContext,
            transactionContext: transactionContext
        );

        return new DispararMensageriaItemOutput
        {
            IdControleMensageria = pendencia.Id,
            Canal = pendencia.Canal,
            StatusAnterior = pendencia.Status,
            StatusAtual = status,
            Erro = true,
            Mensagem = mensagemFinal
        };
    }

    /// <summary>
    /// Decides whether a REPROCESSAR payload must be rebuilt. Blank or unparseable JSON always
    /// does. A WhatsApp payload needs both Telefone and Mensagem. An e-mail payload needs at least
    /// one entry in Destinatarios and a CorpoMensagem. Any other channel returns false.
    /// </summary>
    private static bool _PayloadPrecisaReconstrucao(string canal, string payloadEnvio)
    {
        if (string.IsNullOrWhiteSpace(payloadEnvio))
        {
            return true;
        }

        try
        {
            if (canal == _CANAL_WHATSAPP)
            {
                EventoWhatsappInput? eventoWhatsappInput = JsonConvert.DeserializeObject<EventoWhatsappInput>(payloadEnvio);

                return eventoWhatsappInput == null ||
                    string.IsNullOrWhiteSpace(eventoWhatsappInput.Telefone) ||
                    string.IsNullOrWhiteSpace(eventoWhatsappInput.Mensagem);
            }

            if (canal == _CANAL_EMAIL)
            {
                EventoEmailInput? eventoEmailInput = JsonConvert.DeserializeObject<EventoEmailInput>(payloadEnvio);

                return eventoEmailInput == null ||
                    eventoEmailInput.Destinatarios == null ||
                    !eventoEmailInput.Destinatarios.Any() ||
                    string.IsNullOrWhiteSpace(eventoEmailInput.CorpoMensagem);
            }

            return false;
        }
        catch (JsonException)
        {
            return true;
        }
    }

    private static bool _CanalSuportado(string canal)
    {
        // The caller already upper-cases canal. The case-insensitive comparison keeps the result
        // the same for any casing passed in.
        return string.Equals(canal, _CANAL_EMAIL, StringComparison.OrdinalIgnoreCase) ||
            string.Equals(canal, _CANAL_WHATSAPP, StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Uses its own transaction on the shared context and stores a null payload as an empty string.
    /// On failure it rolls back and rethrows into _ProcessarItem's general handler, where the item
    /// is counted as a failed attempt.
    /// </summary>
    private void _AtualizarPayloadEnvio(int idControleMensageria, string payloadEnvio, EnterpriseDBContext dbContext, ITransactionContext transactionContext)
    {
        try
        {
            transactionContext.BeginTransaction(dbContext);

            ControleMensageria controleMensageria = _ObterControleMensageriaParaAtualizacao(dbContext, idControleMensageria);
            controleMensageria.PayloadEnvio = payloadEnvio ?? string.Empty;

            dbContext.SaveChanges();
            transactionContext.Commit();
        }
        catch
        {
            transactionContext.Rollback();
            throw;
        }
    }

    /// <summary>
    /// Single write path for the control record. It begins a transaction, re-reads the row under
    /// lock, reads the database time, checks for regression, applies the fields, adds history,
    /// saves and commits. A null status, request return or observation leaves the stored value as
    /// it is.
    /// </summary>
    private void _AtualizarControleMensageria(
        int idControleMensageria,
        int oidUsuario,
        string? novoStatus,
        string? retornoRequisicao,
        string? observacao,
        bool incrementarTentativas,
        DateTime? enviadoEm,
        EnterpriseDBContext dbContext,
        ITransactionContext transactionContext,
        string? idMensagemWhatsapp = null)
    {
        try
        {
            transactionContext.BeginTransaction(dbContext);

            ControleMensageria controleMensageria = _ObterControleMensageriaParaAtualizacao(dbContext, idControleMensageria);
            DateTime dataHoraAtualBD = new ObterDataHoraBD().Executar(dbContext);
            // The status the history row records: the new status when one is given, otherwise the
            // status currently stored.
            string statusFinal = string.IsNullOrWhiteSpace(novoStatus) ? controleMensageria.Status : novoStatus;

            // A regression is dropped silently. The transaction commits with no changes, so
            // attempts, fields and history all stay untouched, even though the caller still
            // reports its own outcome.
            if (_EhRegressaoDeStatus(controleMensageria, novoStatus))
            {
                transactionContext.Commit();
                return;
            }

            if (!string.IsNullOrWhiteSpace(novoStatus))
            {
                controleMensageria.Status = novoStatus;
            }

            if (incrementarTentativas)
            {
                controleMensageria.Tentativas += 1;
            }

            // An explicit EnviadoEm takes precedence. Otherwise, reaching ENVIADO stamps the
            // database time, which is how WhatsApp successes get their send time since they pass
            // null.
            if (enviadoEm.HasValue)
            {
                controleMensageria.EnviadoEm = enviadoEm.Value;
            }
            else if (string.Equals(statusFinal, _STATUS_ENVIADO, StringComparison.OrdinalIgnoreCase))
            {
                controleMensageria.EnviadoEm = dataHoraAtualBD;
            }

            // Only null skips these assignments. An empty string still overwrites the stored
            // request return or observation.
            if (retornoRequisicao != null)
            {
                controleMensageria.RetornoRequisicao = retornoRequisicao;
            }

            if (observacao != null)
            {
                controleMensageria.Observacao = FormatarTexto.TruncarTexto(observacao, _TAMANHO_MAXIMO_OBSERVACAO);
            }

            // A history row is added for every applied update, including retries that keep the
            // same status. A null request return is stored as an empty string.
            dbContext.ControleMensageriaHistorico.Add(new ControleMensageriaHistorico
            {
                IdControleMensageria = controleMensageria.Id,
                CriadoEm = dataHoraAtualBD,
                Status = statusFinal,
                RetornoRequisicao = retornoRequisicao ?? string.Empty,
                Observacao = FormatarTexto.TruncarTexto(observacao, _TAMANHO_MAXIMO_OBSERVACAO),
                OidUsuario = oidUsuario,
                IdMensagemWhatsapp = idMensagemWhatsapp
            });

            dbContext.SaveChanges();
            transactionContext.Commit();
        }
        catch
        {
            transactionContext.Rollback();
            throw;
        }
    }

    /// <summary>
    /// Detaches any tracked copy first, because a tracking query returns an already tracked
    /// instance without refreshing its values. The SQL Server hints UPDLOCK and ROWLOCK keep the
    /// row locked until the surrounding transaction ends. Single throws when the id no longer
    /// exists.
    /// </summary>
    private static ControleMensageria _ObterControleMensageriaParaAtualizacao(EnterpriseDBContext dbContext, int idControleMensageria)
    {
        EntityEntry<ControleMensageria>? entradaExistente = dbContext.ChangeTracker
            .Entries<ControleMensageria>()
            .FirstOrDefault(entrada => entrada.Entity.Id == idControleMensageria);

        if (entradaExistente != null)
        {
            entradaExistente.State = EntityState.Detached;
        }

        return dbContext.ControleMensageria
            .FromSqlRaw("SELECT * FROM msg.ControleMensageria WITH (UPDLOCK, ROWLOCK) WHERE ID = {0}", idControleMensageria)
            .Single();
    }

    /// <summary>
    /// Returns true when novoStatus would move a record backwards. That covers ENFILEIRADO on a
    /// record that already has EnviadoEm, or ENVIADO/ENTREGUE/LIDO being replaced by ENFILEIRADO,
    /// ERRO_APLICACAO or ERRO_ENVIO_MENSAGEM. Example: current LIDO with new ERRO_ENVIO_MENSAGEM
    /// gives true. Current ENVIADO with new ERRO_CADASTRO gives false, since that status is not
    /// listed. A null or blank novoStatus is never a regression.
    /// </summary>
    private static bool _EhRegressaoDeStatus(ControleMensageria? conteudoAtual, string? novoStatus)
    {
        if (conteudoAtual == null || string.IsNullOrWhiteSpace(novoStatus))
        {
            return false;
        }

        string statusAtual = (conteudoAtual.Status ?? string.Empty).Trim().ToUpperInvariant();
        string statusNovo = (novoStatus ?? string.Empty).Trim().ToUpperInvariant();

        if (statusNovo == _STATUS_ENFILEIRADO && conteudoAtual.EnviadoEm.HasValue)
        {
            return true;
        }

        string[] statusAtuaisAvancados = new[]
        {
            _STATUS_ENVIADO,
            "ENTREGUE",
            "LIDO"
        };

        string[] statusNovosRegressivos = new[]
        {
            _STATUS_ENFILEIRADO,
            _STATUS_ERRO_APLICACAO,
            _STATUS_ERRO_ENVIO_MENSAGEM
        };

        return statusAtuaisAvancados.Contains(statusAtual)
            && statusNovosRegressivos.Contains(statusNovo);
    }

    private DispararMensageriaCanalResultado _DispararEmail(EventoEmailInput payload, EnterpriseDBContext dbContext)
    {
        // Publishes through AdicionarEventoEmail with a fresh TransactionContext, separate from
        // the dispatch context, and a Kafka registrar.
        ResultadoOperacao<AdiconarEventoSucessoOutput> resultadoAdicionarEmail = new AdicionarEventoEmail().Executar(
            payload,
            dbContext,
            new TransactionContext(),
            new RegistrarEnvioEmailMicroKafka()
        );

        // Built for success and failure alike, so the record always shows the operation status,
        // the result flag and any error message.
        string retornoRequisicao = JsonConvert.SerializeObject(new
        {
            Status = resultadoAdicionarEmail.Status,
            Sucesso = resultadoAdicionarEmail.Resultado?.Sucesso ?? false,
            Mensagem = resultadoAdicionarEmail.Erro?.Mensagem
        });

        // Success needs both a SUCESSO status and Resultado.Sucesso. E-mail success yields
        // ENFILEIRADO, not ENVIADO, so no send time is stamped.
        if (resultadoAdicionarEmail.Status == StatusOperacao.SUCESSO && (resultadoAdicionarEmail.Resultado?.Sucesso ?? false))
        {
            return new DispararMensageriaCanalResultado
            {
                Sucesso = true,
                StatusSucesso = _STATUS_ENFILEIRADO,
                RetornoRequisicao = retornoRequisicao,
                Observacao = FormatarTexto.TruncarTexto("Enviado para o KAFKA [" + ObterEnderecoMicroKafka._() + "] tópico [EnvioEmail].", 254)
            };
        }

        // A failure is retryable only when the message contains one of the expressions checked by
        // _FalhaPermiteReenvioInteligente.
        string mensagemFalha = resultadoAdicionarEmail.Erro?.Mensagem ?? "Erro ao registrar evento de e-mail no KAFKA.";

        return new DispararMensageriaCanalResultado
        {
            Sucesso = false,
            Reprocessavel = _FalhaPermiteReenvioInteligente(mensagemFalha),
            RetornoRequisicao = retornoRequisicao,
            Observacao = FormatarTexto.TruncarTexto("Falha ao enfileirar no KAFKA: " + mensagemFalha, _TAMANHO_MAXIMO_OBSERVACAO)
        };
    }

    /// <summary>
    /// Steps run in order and stop at the first failure: API availability, session resolution, text
    /// send, then attachments. API unavailability is always retryable. Session failures use the
    /// session's own flag. Send failures depend on the message text.
    /// </summary>
    private DispararMensageriaCanalResultado _DispararWhatsapp(EventoWhatsappInput payload, EnterpriseDBContext dbContext)
    {
        ResultadoOperacao<bool> resultadoValidarApi = new ValidarDisponibilidadeMuWhatsapp().Executar();

        if (resultadoValidarApi.Status != StatusOperacao.SUCESSO)
        {
            string mensagemFalha = resultadoValidarApi.Erro?.Mensagem ?? "API MuWhatsapp não está disponível.";

            return _CriarFalhaWhatsapp(mensagemFalha, reprocessavel: true, retorno: JsonConvert.SerializeObject(new { mensagem = mensagemFalha }));
        }

        ResolucaoSessaoWhatsapp resolucaoSessao = _ResolverSessaoWhatsapp(payload, dbContext);

        if (!resolucaoSessao.Sucesso)
        {
            return _CriarFalhaWhatsapp(
                resolucaoSessao.Mensagem,
                resolucaoSessao.Reprocessavel,
                JsonConvert.SerializeObject(new { mensagem = resolucaoSessao.Mensagem })
            );
        }

        // The HTML message is converted to WhatsApp formatting, and null copy lists or attachments
        // become empty lists. TipoMensagem and its identifier are blanked in the send input. The
        // origin is carried in the telemetry document instead.
        EnviarMensagemWhatsappInput entradaMensagem = new EnviarMensagemWhatsappInput
        {
            Telefone = payload.Telefone,
            ListaTelefoneCopia = payload.ListaTelefoneCopia ?? new List<string>(),
            Mensagem = HtmlFormatter.ConverterHtmlParaWhatsapp(payload.Mensagem),
            Anexos = payload.Anexos ?? new List<Contratos.AnexoWhatsappInput>(),
            TipoMensagem = string.Empty,
            IdentificadorTipoMensagem = 0
        };

        MuWhatsapp.Telemetria.TelemetriaWhatsappContexto telemetriaWhatsapp = new MuWhatsapp.Telemetria.TelemetriaWhatsappContexto
        {
            origem = "MENSAGERIA",
            documento = ObterDocumentoTelemetria(payload)
        };

        ResultadoOperacao<List<EnviarWhatsappOutput>> resultadoEnvioMensagem = new EnviarWhatsapp().Execute(
            resolucaoSessao.Sessao,
            entradaMensagem,
            telemetriaWhatsapp
        );

        if (resultadoEnvioMensagem.Status != StatusOperacao.SUCESSO)
        {
            string mensagemFalha = resultadoEnvioMensagem.Erro?.Mensagem ?? "Erro ao enviar mensagem via MuWhatsapp API.";

            return _CriarFalhaWhatsapp(
                mensagemFalha,
                _FalhaPermiteReenvioInteligente(mensagemFalha),
                JsonConvert.SerializeObject(new
                {
                    status = resultadoEnvioMensagem.Status,
                    mensagem = mensagemFalha
                })
            );
        }

        string retornoRequisicao = JsonConvert.SerializeObject(new
        {
            mensagem = resultadoEnvioMensagem.Resultado,
            anexos = new List<RespostaEnvioImagemOutput>()
        });
        // The id comes from the text send, taken before any attachment is sent.
        string? idMensagemWhatsapp = _ExtrairPrimeiroIdMensagemWhatsapp(resultadoEnvioMensagem.Resultado);

        // Attachments go out after the text. If they fail, the text has already been sent, and the
        // failure return records both results.
        if (entradaMensagem.Anexos.Any())
        {
            ResultadoOperacao<List<RespostaEnvioImagemOutput>> resultadoEnvioAnexos = new EnviarArquivo().Execute(
                resolucaoSessao.Sessao,
                entradaMensagem,
                telemetriaWhatsapp
            );

            if (resultadoEnvioAnexos.Status != StatusOperacao.SUCESSO)
            {
                string mensagemFalha = resultadoEnvioAnexos.Erro?.Mensagem ?? "Erro ao enviar anexos via MuWhatsapp API.";

                return _CriarFalhaWhatsapp(
                    mensagemFalha,
                    _FalhaPermiteReenvioInteligente(mensagemFalha),
                    JsonConvert.SerializeObject(new
                    {
                        statusMensagem = resultadoEnvioMensagem.Status,
                        mensagemEnviada = resultadoEnvioMensagem.Resultado,
                        statusAnexos = resultadoEnvioAnexos.Status,
                        mensagem = mensagemFalha
                    })
                );
            }

            retornoRequisicao = JsonConvert.SerializeObject(new
            {
                mensagem = resultadoEnvioMensagem.Resultado,
                anexos = resultadoEnvioAnexos.Resultado
            });
        }

        // EnviadoEm is left null so that _AtualizarControleMensageria stamps the database time
        // when it applies ENVIADO.
        return new DispararMensageriaCanalResultado
        {
            Sucesso = true,
            StatusSucesso = _STATUS_ENVIADO,
            EnviadoEm = null,
            RetornoRequisicao = retornoRequisicao,
            IdMensagemWhatsapp = idMensagemWhatsapp,
            Observacao = FormatarTexto.TruncarTexto($"Sucesso | MuWhatsapp [{Enterprise.UseCases.MuWhatsapp.ConstantesMuWhatsapp.GetUrlApiMuWhatsapp()}] sessão [{resolucaoSessao.Sessao}].", 254)
        };
    }

    /// <summary>
    /// Flattens every response list and returns the first non-blank id, trimmed. A null list, or
    /// any exception while walking it, gives null.
    /// </summary>
    private static string? _ExtrairPrimeiroIdMensagemWhatsapp(List<EnviarWhatsappOutput>? resultados)
    {
        try
        {
            return resultados?
                .Where(resultado => resultado?.response != null)
                .SelectMany(resultado => resultado.response)
                .Select(mensagem => mensagem?.id)
                .Where(id => !string.IsNullOrWhiteSpace(id))
                .FirstOrDefault()?.Trim();
        }
        catch
        {
            return null;
        }
    }

    /// <summary>
    /// Example: TipoMensagem "FILIAL" with identifier 42 gives "FILIAL:42". A blank type or a
    /// non-positive identifier gives null.
    /// </summary>
    private static string? ObterDocumentoTelemetria(EventoWhatsappInput payload)
    {
        if (payload == null || string.IsNullOrWhiteSpace(payload.TipoMensagem) || payload.IdentificadorTipoMensagem <= 0)
        {
            return null;
        }

        return $"{payload.TipoMensagem}:{payload.IdentificadorTipoMensagem}";
    }

    /// <summary>
    /// Blank or PADRAO selects SessaoPadrao. FILIAL selects Filial_ plus the branch code, for
    /// example CodigoFilial "010" gives "Filial_010". Any other type, a non-positive identifier or
    /// an unknown branch is a non-retryable failure.
    /// </summary>
    private ResolucaoSessaoWhatsapp _ResolverSessaoWhatsapp(EventoWhatsappInput payload, EnterpriseDBContext dbContext)
    {
        string tipoMensagem = (payload?.TipoMensagem ?? string.Empty).Trim().ToUpperInvariant();

        if (string.IsNullOrWhiteSpace(tipoMensagem) || tipoMensagem == "PADRAO")
        {
            return _ValidarSessaoWhatsapp("SessaoPadrao", reprocessavel: true);
        }

        if (tipoMensagem != "FILIAL")
        {
            return new ResolucaoSessaoWhatsapp
            {
                Sucesso = false,
                Reprocessavel = false,
                Mensagem = "TipoMensagem [" + payload?.TipoMensagem + "] inválido para disparo do whatsapp."
            };
        }

        if ((payload?.IdentificadorTipoMensagem ?? 0) <= 0)
        {
            return new ResolucaoSessaoWhatsapp
            {
                Sucesso = false,
                Reprocessavel = false,
                Mensagem = "IdentificadorTipoMensagem inválido para disparo do whatsapp por filial."
            };
        }

        // Read without tracking and projected to the code alone, so nothing is added to the change
        // tracker that the later locked re-read would have to detach.
        var filial = dbContext.Filiais
            .AsNoTracking()
            .Where(item => item.Oid == payload.IdentificadorTipoMensagem)
            .Select(item => new
            {
                item.CodigoFilial
            })
            .FirstOrDefault();

        if (filial == null || string.IsNullOrWhiteSpace(filial.CodigoFilial))
        {
            return new ResolucaoSessaoWhatsapp
            {
                Sucesso = false,
                Reprocessavel = false,
                Mensagem = $"Filial [{payload.IdentificadorTipoMensagem}] não encontrada para envio do whatsapp."
            };
        }

        string sessao = $"Filial_{filial.CodigoFilial}";
        ResolucaoSessaoWhatsapp resolucaoSessaoFilial = _ValidarSessaoWhatsapp(sessao, reprocessavel: true);

        if (resolucaoSessaoFilial.Sucesso)
        {
            return resolucaoSessaoFilial;
        }

        // When the branch session fails validation, its message is discarded and the SessaoPadrao
        // check decides the outcome.
        return _ValidarSessaoWhatsapp("SessaoPadrao", reprocessavel: true);
    }

    /// <summary>
    /// Runs four remote or storage checks in order: the active session list, the exact name in that
    /// list, a stored token, and a CONNECTED status compared without regard to case. Every failure
    /// carries the caller's reprocessavel flag, which both callers here pass as true.
    /// </summary>
    private ResolucaoSessaoWhatsapp _ValidarSessaoWhatsapp(string sessao, bool reprocessavel)
    {
        ResultadoOperacao<List<string>> resultadoSessoesAtivas = new ListarSessoes()._("galraRoMuWhatsapp");

        if (resultadoSessoesAtivas.Status != StatusOperacao.SUCESSO)
        {
            return new ResolucaoSessaoWhatsapp
            {
                Sucesso = false,
                Reprocessavel = reprocessavel,
                Mensagem = resultadoSessoesAtivas.Erro?.Mensagem ?? "Não foi possível consultar as sessões do MuWhatsapp."
            };
        }

        // List.Contains compares ordinally, so the session name must match the API's entry
        // exactly, including letter case.
        if (!resultadoSessoesAtivas.Resultado!.Contains(sessao))
        {
            return new ResolucaoSessaoWhatsapp
            {
                Sucesso = false,
                Reprocessavel = reprocessavel,
                Mensagem = "Sessão [" + sessao + "] não está ativa na API MuWhatsapp."
            };
        }

        if (!TokenStorageWhatsapp.TokenExists(sessao))
        {
            return new ResolucaoSessaoWhatsapp
            {
                Sucesso = false,
                Reprocessavel = reprocessavel,
                Mensagem = "Token da sessão [" + sessao + "] não encontrado."
            };
        }

        ResultadoOperacao<StatusSessaoDetalhadoOutput> resultadoStatusSessao = new ObterStatusDaSessao()._(sessao);

        if (resultadoStatusSessao.Status != StatusOperacao.SUCESSO)
        {
            return new ResolucaoSessaoWhatsapp
            {
                Sucesso = false,
                Reprocessavel = reprocessavel,
                Mensagem = resultadoStatusSessao.Erro?.Mensagem ?? "Não foi possível obter o status da sessão [" + sessao + "]."
            };
        }

        if (!string.Equals(resultadoStatusSessao.Resultado?.status, "CONNECTED", StringComparison.OrdinalIgnoreCase))
        {
            return new ResolucaoSessaoWhatsapp
            {
                Sucesso = false,
                Reprocessavel = reprocessavel,
                Mensagem = "Sessão [" + sessao + "] não está configurada para envio."
            };
        }

        return new ResolucaoSessaoWhatsapp
        {
            Sucesso = true,
            Sessao = sessao
        };
    }

    private static DispararMensageriaCanalResultado _CriarFalhaWhatsapp(string mensagem, bool reprocessavel, string retorno)
    {
        // Failure observations get a fixed prefix and are cut to 500 characters. The request
        // return is stored as given.
        return new DispararMensageriaCanalResultado
        {
            Sucesso = false,
            Reprocessavel = reprocessavel,
            RetornoRequisicao = retorno,
            Observacao = FormatarTexto.TruncarTexto("Falha no envio via MuWhatsapp: " + mensagem, _TAMANHO_MAXIMO_OBSERVACAO)
        };
    }

    /// <summary>
    /// Bounds are inclusive and compared with the database time of day. When start is not after end
    /// the window is a normal interval: 12:00–14:00 includes 13:00. Otherwise it wraps midnight:
    /// 22:00–06:00 includes 23:00 and 05:59 but not 12:00. A missing bound means no window.
    /// </summary>
    private static bool _EstaDentroJanelaSilencio(DateTime dataHoraAtual, TimeSpan? horaSilencioInicio, TimeSpan? horaSilencioFim)
    {
        if (!horaSilencioInicio.HasValue || !horaSilencioFim.HasValue)
        {
            return false;
        }

        TimeSpan horaAtual = dataHoraAtual.TimeOfDay;

        if (horaSilencioInicio <= horaSilencioFim)
        {
            return horaAtual >= horaSilencioInicio && horaAtual <= horaSilencioFim;
        }

        return horaAtual >= horaSilencioInicio || horaAtual <= horaSilencioFim;
    }

    /// <summary>
    /// Returns true when the failure looks transient: a blank message, or normalised text
    /// containing any listed expression. A match allows the retry. Example: "Conexão recusada"
    /// becomes "conexao recusada" and matches "conexao". "Destinatário inválido" matches nothing
    /// and gives false.
    /// </summary>
    private static bool _FalhaPermiteReenvioInteligente(string mensagem)
    {
        if (string.IsNullOrWhiteSpace(mensagem))
        {
            return true;
        }

        string mensagemNormalizada = _NormalizarTexto(mensagem);
        string[] expressoesNaoReprocessaveis =
        {
            "timeout",
            "temporario",
            "temporariamente",
            "indisponivel",
            "api muwhatsapp nao esta disponivel",
            "sessao",
            "desconectada",
            "desconectado",
            "token",
            "nao esta ativa",
            "nao esta configurada",
            "network",
            "rede",
            "connection",
            "conexao",
            "kafka"
        };

        return expressoesNaoReprocessaveis.Any(mensagemNormalizada.Contains);
    }

    private static string _NormalizarTexto(string valor)
    {
        // FormD splits accented letters into a base letter plus a combining mark, so removing
        // NonSpacingMark characters strips the accents. Example: "Indisponível" becomes
        // "indisponivel".
        string textoNormalizado = (valor ?? string.Empty).Normalize(NormalizationForm.FormD);
        StringBuilder builder = new StringBuilder(textoNormalizado.Length);

        foreach (char caractere in textoNormalizado)
        {
            if (char.GetUnicodeCategory(caractere) != System.Globalization.UnicodeCategory.NonSpacingMark)
            {
                builder.Append(char.ToLowerInvariant(caractere));
            }
        }

        return builder.ToString().Normalize(NormalizationForm.FormC);
    }

    /// <summary>
    /// Shape of one pending row as loaded by _ObterPendencias. Processing needs both
    /// EventoEncontrado and IdEvento. A null MaximoTentativas disables retries. The silence times
    /// are compared with the time of day only.
    /// </summary>
    private class ControleMensageriaPendente
    {
        public int Id { get; set; }

        public int OidUsuario { get; set; }

        public string Canal { get; set; }

        public string PayloadEnvio { get; set; }

        public string PayloadEntradaItem { get; set; }

        public string Status { get; set; }

        public int Tentativas { get; set; }

        public int? IdEvento { get; set; }

        public bool EventoEncontrado { get; set; }

        public int? MaximoTentativas { get; set; }

        public TimeSpan? HoraSilencioInicio { get; set; }

        public TimeSpan? HoraSilencioFim { get; set; }
    }

    /// <summary>
    /// Outcome of session selection. Sessao is set only when Sucesso is true. Mensagem and
    /// Reprocessavel matter only on failure.
    /// </summary>
    private class ResolucaoSessaoWhatsapp
    {
        public bool Sucesso { get; set; }

        public bool Reprocessavel { get; set; }

        public string Sessao { get; set; }

        public string Mensagem { get; set; }
    }
}
