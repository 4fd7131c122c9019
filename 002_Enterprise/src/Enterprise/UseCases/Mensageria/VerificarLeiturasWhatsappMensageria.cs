/*
 * Checks WhatsApp messages that the messaging control table records as sent or delivered within a
 * recent window, asks the messaging service for each one's status, and promotes the record to
 * delivered or read with matching history rows. Executar validates its arguments, resolves
 * defaults, loads the candidates in one query, and fills each candidate's message id and session
 * from history or stored return payloads in a second query. Each candidate is then processed on
 * its own: a query context is resolved, the status is fetched through the
 * ConsultarStatusMensagemFn delegate, and any change is saved in its own transaction, so a failed
 * write leaves earlier commits in place. Outcome strings collected across the loop are logged as
 * one summary at the end.
 */
using Enterprise.DB.TransactionContext;
using Enterprise.Logging;
using Enterprise.Models;
using Enterprise.UseCases.MuWhatsapp;
using Enterprise.UseCases.MuWhatsapp.EndPoints;
using Enterprise.UseCases.MuWhatsapp.EndPoints.Contratos;
using Enterprise.UseCases.Contratos;
using Enterprise.UseCases.Mensageria.Gerenciador;
using Enterprise.Utils;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Enterprise.UseCases.Mensageria;

public class VerificarLeiturasWhatsappMensageria
{
    /// <summary>
    /// Window size in days, used when the input gives none or a value that is zero or negative.
    /// </summary>
    private const int _DIAS_CONSULTA_PADRAO = 7;
    /// <summary>
    /// Row cap for one run; the same value also caps the length of error messages and history
    /// observations through TruncarTexto.
    /// </summary>
    private const int _LIMITE_REGISTROS_PADRAO = 500;

    /// <summary>
    /// Status lookup used by _ProcessarCandidato; because it is a settable property, callers can
    /// replace the lookup without touching the processing loop.
    /// </summary>
    public Func<ConsultaStatusMensagemWhatsappRequest, ResultadoOperacao<ConsultarStatusMensagemWhatsappOutput>> ConsultarStatusMensagemFn { get; set; }

    private readonly Log _log = new("VerificarLeiturasWhatsappMensageria");

    public VerificarLeiturasWhatsappMensageria()
    {
        // Default lookup: with a session it queries the session directly and maps the raw answer;
        // without one it uses the user, code and type route.
        ConsultarStatusMensagemFn = request =>
        {
            if (!string.IsNullOrWhiteSpace(request.Sessao))
            {
                var respostaStatusMensagem = new ConsultarStatusMensagem().Execute(request.Sessao.Trim(), request.IdMensagemWhatsapp);

                if (respostaStatusMensagem.Status == StatusOperacao.SUCESSO && respostaStatusMensagem.Resultado != null)
                {
                    return ResultadoOperacao<ConsultarStatusMensagemWhatsappOutput>.Sucesso(
                        ConsultarStatusMensagemWhatsapp.MapearStatusMensagem(respostaStatusMensagem.Resultado));
                }

                // A raw call that reports success but has a null result also ends here, as a
                // failure carrying that call's error.
                return ResultadoOperacao<ConsultarStatusMensagemWhatsappOutput>.Falha(respostaStatusMensagem.Erro);
            }

            // No session available, so the lookup relies on the code and type chosen by
            // _ObterContextoConsulta.
            return new ConsultarStatusMensagemWhatsapp().Executar(
                request.OidUsuario,
                request.IdMensagemWhatsapp,
                request.Codigo,
                request.Tipo,
                request.DbContext);
        };
    }
    public ResultadoOperacao<VerificarLeiturasWhatsappMensageriaOutput> Executar(
        Enterprise.DB.EnterpriseDBContext dbContext,
        ITransactionContext transactionContext,
        VerificarLeiturasWhatsappMensageriaInput input = null)
    {
        // These null checks sit outside the try, so they return a validation error rather than
        // going through exception mapping.
        if (dbContext == null)
            return ResultadoOperacao<VerificarLeiturasWhatsappMensageriaOutput>.ErroValidacao("Nao foi possivel obter o DBContext.");

        if (transactionContext == null)
            return ResultadoOperacao<VerificarLeiturasWhatsappMensageriaOutput>.ErroValidacao("Nao foi possivel obter o TransactionContext.");

        try
        {
            // A null input means every option falls back to its default.
            input ??= new VerificarLeiturasWhatsappMensageriaInput();

            // For example, null, 0 or -3 all become 7, while 3 is kept as 3.
            var diasParaConsultar = input.DiasParaConsultar ?? _DIAS_CONSULTA_PADRAO;
            if (diasParaConsultar <= 0)
                diasParaConsultar = _DIAS_CONSULTA_PADRAO;

            var limiteRegistros = input.LimiteRegistros ?? _LIMITE_REGISTROS_PADRAO;
            if (limiteRegistros <= 0)
                limiteRegistros = _LIMITE_REGISTROS_PADRAO;

            // The database clock is used both for the window start and for every timestamp
            // written, so all times come from one source.
            var dataHoraBD = new ObterDataHoraBD().Executar(dbContext);
            // For example, a database time of day 10 at 12:00 with 7 days gives a window starting
            // on day 3 at 12:00.
            var dataInicialConsulta = dataHoraBD.AddDays(-diasParaConsultar);

            var candidatos = _ObterMensagensEnviadasWhatsapp(
                dbContext,
                dataInicialConsulta,
                limiteRegistros);

            // Must run before the loop: it fills IdMensagemWhatsapp and SessaoWhatsapp on the same
            // candidate objects, which the projection query leaves empty.
            _PreencherIdsMensagemWhatsapp(
                candidatos,
                dbContext);

            // TotalEncontrados counts the rows after Take, so it never exceeds limiteRegistros.
            var output = new VerificarLeiturasWhatsappMensageriaOutput
            {
                DiasParaConsultar = diasParaConsultar,
                LimiteRegistros = limiteRegistros,
                DataInicialConsulta = dataInicialConsulta,
                DataFinalConsulta = dataHoraBD,
                TotalEncontrados = candidatos.Count,
                Resultados = []
            };

            // One line per candidate is appended to one of these lists by _ProcessarCandidato or
            // the catch below, for the summary log.
            var lidas = new List<string>();
            var entregues = new List<string>();
            var semAlteracao = new List<string>();
            var erros = new List<string>();


            foreach (var candidato in candidatos)
            {
                // Counted before the attempt, so a candidate that throws still counts as
                // processed.
                output.ItensProcessados++;

                try
                {
                    var resultado = _ProcessarCandidato(
                        candidato,
                        dataHoraBD,
                        dbContext,
                        transactionContext,
                        lidas,
                        entregues,
                        semAlteracao,
                        erros);

                    output.Resultados.Add(resultado);

                    if (resultado.Erro)
                    {
                        output.ItensComErro++;
                        continue;
                    }

                    // Read is tested first because read results also set Entregue, so each item is
                    // counted in exactly one bucket.
                    if (resultado.Lida)
                        output.ItensLidos++;
                    else if (resultado.Entregue)
                        output.ItensEntregues++;
                    else
                        output.ItensSemAlteracao++;
                }
                catch (Exception ex)
                {
                    // A throw from one candidate, such as a failed save after rollback, is
                    // recorded here and the loop moves on to the next one.
                    output.ItensComErro++;

                    var mensagemErro = FormatarTexto.TruncarTexto(ex.Message, _LIMITE_REGISTROS_PADRAO);
                    erros.Add($"Controle [{candidato.Id}] - {mensagemErro}");

                    output.Resultados.Add(new VerificarLeituraWhatsappMensageriaItemOutput
                    {
                        IdControleMensageria = candidato.Id,
                        IdMensagemWhatsapp = candidato.IdMensagemWhatsapp,
                        StatusAnterior = candidato.Status,
                        StatusAtual = candidato.Status,
                        Erro = true,
                        Mensagem = mensagemErro
                    });
                }
            }

            _RegistrarResumoLog(output, lidas, entregues, semAlteracao, erros);

            return ResultadoOperacao<VerificarLeiturasWhatsappMensageriaOutput>.Sucesso(output);
        }
        catch (Exception ex)
        {
            // Only failures outside the per-item try reach here, such as the clock lookup or the
            // two queries.
            _log.Error("Erro geral ao verificar leituras do WhatsApp: " + ex.Message);
            return ObterResultadoOperacaoParaExcecao<VerificarLeiturasWhatsappMensageriaOutput>.Obter(ex);
        }
    }

    /// <summary>
    /// Decides one candidate's outcome, writes any status change, and appends one line to the
    /// matching list. On a throw it appends nothing, and the caller records the error.
    /// </summary>
    private VerificarLeituraWhatsappMensageriaItemOutput _ProcessarCandidato(
        ControleWhatsappEnviado candidato,
        DateTime dataHoraBD,
        Enterprise.DB.EnterpriseDBContext dbContext,
        ITransactionContext transactionContext,
        List<string> lidas,
        List<string> entregues,
        List<string> semAlteracao,
        List<string> erros)
    {
        // Without a message id there is nothing to query, so the candidate is reported as an error
        // and the database is not touched.
        if (string.IsNullOrWhiteSpace(candidato.IdMensagemWhatsapp))
        {
            const string mensagemErro = "IdMensagemWhatsapp nao encontrado no historico nem no retorno gravado.";
            erros.Add($"Controle [{candidato.Id}] - {mensagemErro}");
            return _CriarResultadoErro(candidato, mensagemErro);
        }

        // When a session was found, payload parsing is skipped; the default lookup queries by
        // session and ignores code and type.
        var contexto = !string.IsNullOrWhiteSpace(candidato.SessaoWhatsapp)
            ? ContextoConsultaWhatsapp.Ok(null, "SESSAOPADRAO")
            : _ObterContextoConsulta(candidato, dbContext);

        if (!contexto.Sucesso)
        {
            erros.Add($"Controle [{candidato.Id}] mensagem [{candidato.IdMensagemWhatsapp}] - {contexto.Mensagem}");
            return _CriarResultadoErro(candidato, contexto.Mensagem);
        }

        // A user id that is not positive is replaced by 1, the same fallback used when history
        // rows are written.
        var respostaStatusMensagem = ConsultarStatusMensagemFn(new ConsultaStatusMensagemWhatsappRequest
        {
            OidUsuario = candidato.OidUsuario > 0 ? candidato.OidUsuario : 1,
            IdMensagemWhatsapp = candidato.IdMensagemWhatsapp,
            Sessao = candidato.SessaoWhatsapp,
            Codigo = contexto.Codigo,
            Tipo = contexto.Tipo,
            DbContext = dbContext
        });

        if (respostaStatusMensagem.Status != StatusOperacao.SUCESSO || respostaStatusMensagem.Resultado == null)
        {
            var mensagemErro = respostaStatusMensagem.Erro?.Mensagem ?? "Nao foi possivel consultar o status da mensagem no MuWhatsapp.";
            erros.Add($"Controle [{candidato.Id}] mensagem [{candidato.IdMensagemWhatsapp}] - {mensagemErro}");
            return _CriarResultadoErro(candidato, mensagemErro);
        }

        var statusMensagem = respostaStatusMensagem.Resultado;
        // The stored status is normalized before the comparisons with "ENTREGUE" below.
        var statusAtual = MensageriaControleUtils.NormalizarStatusBanco(candidato.Status);

        // Viewed is checked before received, so a viewed message goes straight to LIDO whatever
        // the delivery flag says.
        if (statusMensagem.foiVisualizada)
        {
            // A record still marked ENVIADO gets both ENTREGUE and LIDO history rows, in that
            // order, so the trail keeps the delivery step; an already delivered record gets only
            // LIDO.
            var deveRegistrarEntrega = statusAtual != "ENTREGUE";
            var statusHistorico = deveRegistrarEntrega
                ? new[] { "ENTREGUE", "LIDO" }
                : new[] { "LIDO" };

            _AtualizarStatusControle(
                candidato,
                "LIDO",
                statusHistorico,
                dataHoraBD,
                dbContext,
                transactionContext);

            lidas.Add($"Controle [{candidato.Id}] mensagem [{candidato.IdMensagemWhatsapp}] ack [{statusMensagem.ack}]");

            return new VerificarLeituraWhatsappMensageriaItemOutput
            {
                IdControleMensageria = candidato.Id,
                IdMensagemWhatsapp = candidato.IdMensagemWhatsapp,
                StatusAnterior = candidato.Status,
                StatusAtual = "LIDO",
                Ack = statusMensagem.ack,
                DescricaoAck = statusMensagem.descricaoAck,
                Viewed = statusMensagem.viewed,
                Lida = true,
                Entregue = true,
                Mensagem = "Mensagem visualizada no WhatsApp."
            };
        }

        if (statusMensagem.foiRecebida)
        {
            // Already delivered and not yet read: no write is made and the item counts as
            // unchanged.
            if (statusAtual == "ENTREGUE")
            {
                semAlteracao.Add($"Controle [{candidato.Id}] mensagem [{candidato.IdMensagemWhatsapp}] ack [{statusMensagem.ack}] ja estava entregue, aguardando leitura.");

                return new VerificarLeituraWhatsappMensageriaItemOutput
                {
                    IdControleMensageria = candidato.Id,
                    IdMensagemWhatsapp = candidato.IdMensagemWhatsapp,
                    StatusAnterior = candidato.Status,
                    StatusAtual = candidato.Status,
                    Ack = statusMensagem.ack,
                    DescricaoAck = statusMensagem.descricaoAck,
                    Viewed = statusMensagem.viewed,
                    Mensagem = "Mensagem ja estava marcada como entregue."
                };
            }

            _AtualizarStatusControle(
                candidato,
                "ENTREGUE",
                ["ENTREGUE"],
                dataHoraBD,
                dbContext,
                transactionContext);

            entregues.Add($"Controle [{candidato.Id}] mensagem [{candidato.IdMensagemWhatsapp}] ack [{statusMensagem.ack}]");

            return new VerificarLeituraWhatsappMensageriaItemOutput
            {
                IdControleMensageria = candidato.Id,
                IdMensagemWhatsapp = candidato.IdMensagemWhatsapp,
                StatusAnterior = candidato.Status,
                StatusAtual = "ENTREGUE",
                Ack = statusMensagem.ack,
                DescricaoAck = statusMensagem.descricaoAck,
                Viewed = statusMensagem.viewed,
                Entregue = true,
                Mensagem = "Mensagem entregue no WhatsApp."
            };
        }

        // Neither received nor viewed yet; the record stays as it is and will be eligible again on
        // the next run while it is inside the window.
        semAlteracao.Add($"Controle [{candidato.Id}] mensagem [{candidato.IdMensagemWhatsapp}] ack [{statusMensagem.ack}] [{statusMensagem.descricaoAck}]");

        return new VerificarLeituraWhatsappMensageriaItemOutput
        {
            IdControleMensageria = candidato.Id,
            IdMensagemWhatsapp = candidato.IdMensagemWhatsapp,
            StatusAnterior = candidato.Status,
            StatusAtual = candidato.Status,
            Ack = statusMensagem.ack,
            DescricaoAck = statusMensagem.descricaoAck,
            Viewed = statusMensagem.viewed,
            Mensagem = "Mensagem ainda nao foi entregue ou visualizada no WhatsApp."
        };
    }

    /// <summary>
    /// Picks WHATSAPP rows in ENVIADO or ENTREGUE with a send time inside the window. Rows moved to
    /// LIDO drop out of later runs. Sorting by send time with Id as a tiebreak makes Take
    /// repeatable: with 800 eligible rows and a limit of 500, the oldest 500 are taken.
    /// </summary>
    private static List<ControleWhatsappEnviado> _ObterMensagensEnviadasWhatsapp(
        Enterprise.DB.EnterpriseDBContext dbContext,
        DateTime dataInicialConsulta,
        int limiteRegistros)
    {
        // The query is untracked and projects into a local class, so _AtualizarStatusControle has
        // to reload the entity before changing it.
        return [.. dbContext.ControleMensageria
            .AsNoTracking()
            .Where(item => item.Canal == "WHATSAPP")
            .Where(item => item.Status == "ENVIADO" || item.Status == "ENTREGUE")
            .Where(item => item.EnviadoEm.HasValue && item.EnviadoEm.Value >= dataInicialConsulta)
            .OrderBy(item => item.EnviadoEm)
            .ThenBy(item => item.Id)
            .Take(limiteRegistros)
            .Select(item => new ControleWhatsappEnviado
            {
                Id = item.Id,
                OidUsuario = item.OidUsuario,
                Status = item.Status,
                PayloadEnvio = item.PayloadEnvio,
                RetornoRequisicao = item.RetornoRequisicao,
                Observacao = item.Observacao
            })];
    }

    private static void _PreencherIdsMensagemWhatsapp(
        List<ControleWhatsappEnviado> candidatos,
        Enterprise.DB.EnterpriseDBContext dbContext)
    {
        // Skips the history query when there are no candidates.
        if (!candidatos.Any())
            return;

        var idsControle = candidatos
            .Select(item => item.Id)
            .ToArray();

        // Loads all history for the candidates newest first and groups it in memory. For each
        // control it keeps the newest row with a non-blank message id, or else the newest row
        // overall.
        var historicos = dbContext.ControleMensageriaHistorico
            .AsNoTracking()
            .Where(item => idsControle.Contains(item.IdControleMensageria))
            .OrderByDescending(item => item.CriadoEm)
            .ThenByDescending(item => item.Id)
            .Select(item => new
            {
                item.IdControleMensageria,
                item.IdMensagemWhatsapp,
                item.Observacao,
                item.RetornoRequisicao
            })
            .ToList()
            .GroupBy(item => item.IdControleMensageria)
            .ToDictionary(
                grupo => grupo.Key,
                grupo => grupo.FirstOrDefault(item => !string.IsNullOrWhiteSpace(item.IdMensagemWhatsapp)) ?? grupo.FirstOrDefault());

        foreach (var candidato in candidatos)
        {
            // A control with no history leaves the variable null; the ?. accesses below handle
            // that.
            historicos.TryGetValue(candidato.Id, out var ultimoHistoricoComRetornoWhatsapp);

            // Order of preference: the trimmed id column of the chosen history row, then an id
            // parsed from that row's return payload, then one parsed from the control's own return
            // payload.
            candidato.IdMensagemWhatsapp =
                string.IsNullOrWhiteSpace(ultimoHistoricoComRetornoWhatsapp?.IdMensagemWhatsapp)
                    ? _ExtrairPrimeiroIdMensagemWhatsapp(ultimoHistoricoComRetornoWhatsapp?.RetornoRequisicao)
                        ?? _ExtrairPrimeiroIdMensagemWhatsapp(candidato.RetornoRequisicao)
                    : ultimoHistoricoComRetornoWhatsapp.IdMensagemWhatsapp.Trim();

            // The session comes from the chosen history row's observation first, then from the
            // control's observation.
            candidato.SessaoWhatsapp =
                _ExtrairSessaoWhatsapp(ultimoHistoricoComRetornoWhatsapp?.Observacao)
                    ?? _ExtrairSessaoWhatsapp(candidato.Observacao);
        }
    }

    /// <summary>
    /// Works out the code and type the non-session lookup needs from the stored send payload; a
    /// payload that cannot be parsed becomes an error context instead of an exception.
    /// </summary>
    private static ContextoConsultaWhatsapp _ObterContextoConsulta(
        ControleWhatsappEnviado candidato,
        Enterprise.DB.EnterpriseDBContext dbContext)
    {
        EventoWhatsappInput payload;
        try
        {
            payload = JsonConvert.DeserializeObject<EventoWhatsappInput>(candidato.PayloadEnvio ?? string.Empty);
        }
        catch (Exception ex)
        {
            return ContextoConsultaWhatsapp.Erro("Payload de whatsapp invalido: " + ex.Message);
        }

        // A null payload or a missing type gives an empty string here, which leads to the
        // default-session context.
        var tipoMensagem = (payload?.TipoMensagem ?? string.Empty).Trim().ToUpperInvariant();

        // Blank, PADRAO and SESSAOPADRAO, compared after trimming and upper-casing, all map to the
        // default session with no code.
        if (string.IsNullOrWhiteSpace(tipoMensagem) || tipoMensagem == "PADRAO" || tipoMensagem == "SESSAOPADRAO")
            return ContextoConsultaWhatsapp.Ok(null, "SESSAOPADRAO");

        if (tipoMensagem == "FILIAL")
        {
            // FILIAL needs a positive branch identifier before the lookup by Oid.
            if ((payload?.IdentificadorTipoMensagem ?? 0) <= 0)
                return ContextoConsultaWhatsapp.Erro("IdentificadorTipoMensagem invalido para consulta por filial.");

            var codigoFilial = dbContext.Filiais
                .AsNoTracking()
                .Where(item => item.Oid == payload.IdentificadorTipoMensagem)
                .Select(item => item.CodigoFilial)
                .FirstOrDefault();

            // The branch code is trimmed before use; a missing or blank code is reported as branch
            // not found.
            if (!string.IsNullOrWhiteSpace(codigoFilial))
                return ContextoConsultaWhatsapp.Ok(codigoFilial.Trim(), "FILIAL");

            return ContextoConsultaWhatsapp.Erro($"Filial [{payload.IdentificadorTipoMensagem}] nao encontrada para consulta do WhatsApp.");
        }

        // Any other type is rejected, so such messages are never checked automatically.
        return ContextoConsultaWhatsapp.Erro($"TipoMensagem [{payload?.TipoMensagem}] nao suportado para consulta automatica de leitura.");
    }

    /// <summary>
    /// Applies one status change and its history rows in a dedicated transaction per candidate.
    /// Single throws when the row has gone, which triggers the rollback and rethrow.
    /// </summary>
    private static void _AtualizarStatusControle(
        ControleWhatsappEnviado candidato,
        string novoStatus,
        IReadOnlyList<string> statusHistoricoParaRegistrar,
        DateTime dataHoraBD,
        Enterprise.DB.EnterpriseDBContext dbContext,
        ITransactionContext transactionContext)
    {
        try
        {
            transactionContext.BeginTransaction(dbContext);

            var registro = dbContext.ControleMensageria.Single(item => item.Id == candidato.Id);
            registro.Status = novoStatus;
            // The delivery time is set only when empty, so a read after an earlier delivery keeps
            // the original time, while a direct read gets the current database time.
            registro.EntregueEm ??= dataHoraBD;

            var oidUsuario = candidato.OidUsuario > 0 ? candidato.OidUsuario : 1;

            // One history row per listed status, in order, all with the same timestamp and the
            // candidate's message id.
            foreach (var statusHistorico in statusHistoricoParaRegistrar)
            {
                dbContext.ControleMensageriaHistorico.Add(new ControleMensageriaHistorico
                {
                    IdControleMensageria = registro.Id,
                    CriadoEm = dataHoraBD,
                    Status = statusHistorico,
                    RetornoRequisicao = string.Empty,
                    Observacao = FormatarTexto.TruncarTexto(_ObterObservacaoHistorico(statusHistorico), _LIMITE_REGISTROS_PADRAO),
                    OidUsuario = oidUsuario,
                    IdMensagemWhatsapp = candidato.IdMensagemWhatsapp,
                });
            }

            // Save and commit happen together; any failure rolls back and rethrows so the caller
            // counts an error, and the finally disposes the transaction on both paths.
            dbContext.SaveChanges();
            transactionContext.Commit();
        }
        catch
        {
            transactionContext.Rollback();
            throw;
        }
        finally
        {
            transactionContext.TransactionDispose();
        }
    }

    /// <summary>
    /// LIDO and ENTREGUE, in any case, get fixed descriptions; any other status is returned as its
    /// own observation.
    /// </summary>
    private static string _ObterObservacaoHistorico(string status)
    {
        if (string.Equals(status, "LIDO", StringComparison.OrdinalIgnoreCase))
            return "Mensagem visualizada no WhatsApp.";

        if (string.Equals(status, "ENTREGUE", StringComparison.OrdinalIgnoreCase))
            return "Mensagem entregue no WhatsApp.";

        return status;
    }

    /// <summary>
    /// Pulls a message id from a stored return JSON, trying mensagens[*].response[*].id, then
    /// response[*].id, then any id containing an underscore; blank or invalid JSON yields null. For
    /// example, {"response":[{"id":" a_1 "}]} misses the first path and returns "a_1" from the
    /// second.
    /// </summary>
    private static string _ExtrairPrimeiroIdMensagemWhatsapp(string retornoRequisicao)
    {
        if (string.IsNullOrWhiteSpace(retornoRequisicao))
            return null;

        try
        {
            var json = JToken.Parse(retornoRequisicao);

            var idMensagemWhatsapp =
                json.SelectTokens("$.mensagens[*].response[*].id")
                    .Values<string>()
                    .FirstOrDefault(valor => !string.IsNullOrWhiteSpace(valor));

            if (!string.IsNullOrWhiteSpace(idMensagemWhatsapp))
                return idMensagemWhatsapp.Trim();

            idMensagemWhatsapp =
                json.SelectTokens("$.response[*].id")
                    .Values<string>()
                    .FirstOrDefault(valor => !string.IsNullOrWhiteSpace(valor));

            if (!string.IsNullOrWhiteSpace(idMensagemWhatsapp))
                return idMensagemWhatsapp.Trim();

            // Last resort: a recursive search over every id, accepting only values containing '_',
            // with the first match trimmed.
            return json.SelectTokens("$..id")
                .Values<string>()
                .FirstOrDefault(valor => !string.IsNullOrWhiteSpace(valor) && valor.Contains('_'))
                ?.Trim();
        }
        catch
        {
            return null;
        }
    }

    /// <summary>
    /// Reads the session as the text inside the first bracket pair after the first "sess" (any
    /// case). For example, "Enviado pela sessao [ loja01 ]" gives "loja01"; a missing marker,
    /// missing brackets or blank content gives null.
    /// </summary>
    private static string _ExtrairSessaoWhatsapp(string observacao)
    {
        if (string.IsNullOrWhiteSpace(observacao))
            return null;

        var indiceSessao = observacao.IndexOf("sess", StringComparison.OrdinalIgnoreCase);
        if (indiceSessao < 0)
            return null;

        var indiceAbreConchete = observacao.IndexOf('[', indiceSessao);
        var indiceFechaConchete = indiceAbreConchete >= 0
            ? observacao.IndexOf(']', indiceAbreConchete + 1)
            : -1;

        // Also rejects a '[' with no ']' after it.
        if (indiceAbreConchete < 0 || indiceFechaConchete <= indiceAbreConchete)
            return null;

        var sessao = observacao
            .Substring(indiceAbreConchete + 1, indiceFechaConchete - indiceAbreConchete - 1)
            .Trim();

        return string.IsNullOrWhiteSpace(sessao) ? null : sessao;
    }

    /// <summary>
    /// Builds an error item that reports the status as unchanged; the message is truncated to the
    /// same 500-character cap.
    /// </summary>
    private static VerificarLeituraWhatsappMensageriaItemOutput _CriarResultadoErro(
        ControleWhatsappEnviado candidato,
        string mensagem)
    {
        return new VerificarLeituraWhatsappMensageriaItemOutput
        {
            IdControleMensageria = candidato.Id,
            IdMensagemWhatsapp = candidato.IdMensagemWhatsapp,
            StatusAnterior = candidato.Status,
            StatusAtual = candidato.Status,
            Erro = true,
            Mensagem = FormatarTexto.TruncarTexto(mensagem, _LIMITE_REGISTROS_PADRAO)
        };
    }

    /// <summary>
    /// Writes the counters first, then one line per non-empty outcome list, with errors at error
    /// level.
    /// </summary>
    private void _RegistrarResumoLog(
        VerificarLeiturasWhatsappMensageriaOutput output,
        List<string> lidas,
        List<string> entregues,
        List<string> semAlteracao,
        List<string> erros)
    {
        _log.Info(
            $"Verificacao de entregas/leituras WhatsApp concluida. Encontrados [{output.TotalEncontrados}], " +
            $"processados [{output.ItensProcessados}], lidos [{output.ItensLidos}], " +
            $"entregues [{output.ItensEntregues}], sem alteracao [{output.ItensSemAlteracao}], erros [{output.ItensComErro}].");

        if (lidas.Any())
            _log.Info($"Mensagens lidas [{lidas.Count}]: {_FormatarResumoLista(lidas)}");

        if (entregues.Any())
            _log.Info($"Mensagens entregues [{entregues.Count}]: {_FormatarResumoLista(entregues)}");

        if (semAlteracao.Any())
            _log.Info($"Mensagens sem alteracao [{semAlteracao.Count}]: {_FormatarResumoLista(semAlteracao)}");

        if (erros.Any())
            _log.Error($"Erros ao verificar entregas/leituras [{erros.Count}]: {_FormatarResumoLista(erros)}");
    }

    /// <summary>
    /// Caps the output at 50 entries; for example, 73 entries give the first 50 joined by " | "
    /// followed by " | ... mais [23]".
    /// </summary>
    private static string _FormatarResumoLista(List<string> itens)
    {
        var itensLog = itens.Take(50).ToList();
        var texto = string.Join(" | ", itensLog);

        if (itens.Count > itensLog.Count)
            texto += $" | ... mais [{itens.Count - itensLog.Count}]";

        return texto;
    }

    /// <summary>
    /// Projection of a control row plus IdMensagemWhatsapp and SessaoWhatsapp, which the query
    /// leaves empty and _PreencherIdsMensagemWhatsapp fills in later.
    /// </summary>
    private class ControleWhatsappEnviado
    {
        public int Id { get; set; }
        public int OidUsuario { get; set; }
        public string Status { get; set; }
        public string PayloadEnvio { get; set; }
        public string RetornoRequisicao { get; set; }
        public string Observacao { get; set; }
        public string IdMensagemWhatsapp { get; set; }
        public string SessaoWhatsapp { get; set; }
    }

    /// <summary>
    /// Outcome of context resolution: Ok carries the code and type for the lookup, and Erro carries
    /// only the message reported for the candidate.
    /// </summary>
    private class ContextoConsultaWhatsapp
    {
        public bool Sucesso { get; set; }
        public string Codigo { get; set; }
        public string Tipo { get; set; }
        public string Mensagem { get; set; }

        public static ContextoConsultaWhatsapp Ok(string codigo, string tipo) => new()
        {
            Sucesso = true,
            Codigo = codigo,
            Tipo = tipo
        };

        public static ContextoConsultaWhatsapp Erro(string mensagem) => new()
        {
            Sucesso = false,
            Mensagem = mensagem
        };
    }
}
