/*
 * Closes or deletes WhatsApp sessions according to a stored configuration and records what
 * happened. Executar checks the diagnostic, then SelecionarSessoes filters sessions by status,
 * preservation lists, idle time and the scheduled day and hour. Each selected session is then
 * deleted or closed, as DeveExcluir decides, and a counter in the shared output object is raised.
 * Registrar stamps the run, publishes it as the last run under a lock and saves it to history.
 * HistoricoEventoSessaoWhatsapp writes per-session events to a Mongo collection and reads them
 * back, connecting lazily and doing nothing when no connection string is configured.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Enterprise.DB;
using Enterprise.Utils;
using Enterprise.Web;
using MongoDB.Driver;

namespace Enterprise.UseCases.MuWhatsapp
{
    public class ExecutarJobEncerramentoWhatsapp
    {
        /// <summary>
        /// Guards only the read and write of ultimaExecucao; the history save in Registrar happens
        /// outside it.
        /// </summary>
        private static readonly object Lock = new object();
        private static readonly HistoricoExecucaoEncerramentoWhatsappMongo Historico = new HistoricoExecucaoEncerramentoWhatsappMongo();
        private static readonly HistoricoEventoSessaoWhatsapp HistoricoEventos = new HistoricoEventoSessaoWhatsapp();
        /// <summary>
        /// Static, so it is shared by every instance of the job; it stays null until Registrar
        /// first runs.
        /// </summary>
        private static ExecutarJobEncerramentoWhatsappOutput ultimaExecucao;

        /// <summary>
        /// agora only feeds the idle and schedule decisions, while iniciadoEm and terminadoEm
        /// always use the real UTC clock.
        /// </summary>
        public ResultadoOperacao<ExecutarJobEncerramentoWhatsappOutput> Executar(UsuarioLogado usuario, EnterpriseDBContext dbContext, DateTime? agora = null)
        {
            try
            {
                DateTime iniciadoEm = DateTime.UtcNow;
                var config = ConfiguracaoEncerramentoWhatsappStore.Obter();
                var output = new ExecutarJobEncerramentoWhatsappOutput
                {
                    job = "WHATSAPP_ENCERRAMENTO",
                    iniciadoEm = iniciadoEm,
                    reaberturaEscalonadaAtiva = config.encerramentoGeral.reaberturaEscalonada?.ativo ?? false
                };

                // With both blocks off the run still goes through Registrar, so it is stored and
                // returned as Sucesso with erro set.
                if (!config.ociosidade.ativo && !config.encerramentoGeral.ativo)
                {
                    return Registrar(output, "Configuracao desligada.");
                }

                ResultadoOperacao<DiagnosticoWhatsappOutput> diagnostico = new ObterDiagnosticoWhatsapp().Executar(usuario, dbContext);
                // A failed diagnostic also returns Sucesso with erro filled from the diagnostic
                // error, then the MuWhatsapp error, then fixed text.
                if (diagnostico.Status != StatusOperacao.SUCESSO || diagnostico.Resultado?.muWhatsapp?.respondeu != true)
                {
                    return Registrar(output, diagnostico.Erro?.Mensagem ?? diagnostico.Resultado?.muWhatsapp?.erro ?? "MuWhatsapp nao respondeu ao diagnostico.");
                }

                // A missing session list is treated as empty, which yields a run with all counters
                // at zero.
                var sessoes = diagnostico.Resultado.muWhatsapp.sessoes ?? new List<SessaoDiagnosticoWhatsappOutput>();
                List<SessaoDiagnosticoWhatsappOutput> selecionadas = SelecionarSessoes(config, sessoes, agora ?? DateTime.UtcNow, output);
                foreach (SessaoDiagnosticoWhatsappOutput sessao in selecionadas)
                {
                    // DeveExcluir repeats the trigger checks to pick deletion over closing for
                    // this session.
                    bool excluirSessao = DeveExcluir(config, sessao, agora ?? DateTime.UtcNow);
                    if (excluirSessao)
                    {
                        var apagar = new ApagarSessaoWhatsapp().ExcluirInterno(sessao.sessao);
                        // A deletion counts only when the call succeeds and its result is true;
                        // anything else goes to falhas.
                        if (apagar.Status == StatusOperacao.SUCESSO && apagar.Resultado)
                        {
                            HistoricoEventos.Salvar(sessao.sessao, sessao.tipoSessao, "EXCLUIDA", MotivoEncerramento(config, sessao));
                            output.excluidas += 1;
                            output.sessoesExcluidas.Add(sessao.sessao);
                        }
                        else
                        {
                            output.falhas += 1;
                            output.sessoesComFalha.Add(sessao.sessao);
                        }
                        // Skips the close step so a deleted session is not also closed.
                        continue;
                    }

                    var encerrar = new EndPoints.FecharSessao().Executar(sessao.sessao, 20);
                    // Closing counts only when the call succeeds and its result reports status
                    // true.
                    if (encerrar.Status == StatusOperacao.SUCESSO
                        && encerrar.Resultado?.status == true)
                    {
                        HistoricoEventos.Salvar(sessao.sessao, sessao.tipoSessao, "ENCERRADA", MotivoEncerramento(config, sessao));
                        output.encerradas += 1;
                        output.sessoesEncerradas.Add(sessao.sessao);
                    }
                    else
                    {
                        output.falhas += 1;
                        output.sessoesComFalha.Add(sessao.sessao);
                    }
                }

                // A null error marks a run that reached every selected session.
                return Registrar(output, null);
            }
            catch (Exception ex)
            {
                // Exceptions bypass Registrar, so neither ultimaExecucao nor the history record
                // this run.
                return ObterResultadoOperacaoParaExcecao<ExecutarJobEncerramentoWhatsappOutput>.Obter(ex);
            }
        }

        /// <summary>
        /// Mutates the counters of output: each eligible session raises avaliadas once and at most
        /// one skip counter. The checks run in this order: preservation, trigger, then disconnected
        /// state.
        /// </summary>
        public List<SessaoDiagnosticoWhatsappOutput> SelecionarSessoes(ConfiguracaoEncerramentoWhatsapp config, List<SessaoDiagnosticoWhatsappOutput> sessoes, DateTime agora, ExecutarJobEncerramentoWhatsappOutput output)
        {
            List<SessaoDiagnosticoWhatsappOutput> selecionadas = new List<SessaoDiagnosticoWhatsappOutput>();
            // Computed once and reused for every session in this pass.
            bool horarioAgendadoAtingido = HorarioAgendadoAtingido(config.encerramentoGeral, agora);
            foreach (SessaoDiagnosticoWhatsappOutput sessao in sessoes.Where(SessaoElegivelParaEncerramento))
            {
                output.avaliadas += 1;
                // A session listed in either block's preserved list is skipped, whichever block
                // would have triggered it.
                if (config.ociosidade.sessoesPreservadas.Contains(sessao.sessao)
                    || config.encerramentoGeral.sessoesPreservadas.Contains(sessao.sessao))
                {
                    output.puladasPorPreservacao += 1;
                    continue;
                }

                bool atingiu = SessaoAtingiuOciosidade(config, sessao);
                bool agendada = config.encerramentoGeral.ativo
                    && horarioAgendadoAtingido
                    && config.encerramentoGeral.tipos.Contains(sessao.tipoSessao);

                // This counter also takes sessions whose type is configured but whose idle time
                // has not reached the threshold.
                if (!atingiu && !agendada)
                {
                    output.puladasPorTipo += 1;
                    continue;
                }

                // A disconnected session is kept only if it would be deleted. For example, with
                // ociosidade.preservarSessao false and its type listed, SessaoAtingiuOciosidade is
                // true, so DeveExcluir is true and the session is selected.
                if (sessao.status == "DESCONECTADO" && !DeveExcluir(config, sessao, agora))
                {
                    output.puladasPorEstado += 1;
                    continue;
                }

                selecionadas.Add(sessao);
            }

            return selecionadas;
        }

        /// <summary>
        /// A session with none of these markers is dropped before counting and never appears in
        /// avaliadas.
        /// </summary>
        private static bool SessaoElegivelParaEncerramento(SessaoDiagnosticoWhatsappOutput sessao)
        {
            if (sessao == null)
            {
                return false;
            }

            return sessao.pssBytes.HasValue
                || sessao.status == "CONFIGURADO"
                || sessao.status == "DESCONECTADO"
                || sessao.status == "AGUARDANDO_LEITURA_QRCODE";
        }

        /// <summary>
        /// The idle rule is checked first. If the idle rule hit with preservarSessao true, but the
        /// schedule also hit with preservarSessao false, the session is still deleted through the
        /// second return.
        /// </summary>
        private static bool DeveExcluir(ConfiguracaoEncerramentoWhatsapp config, SessaoDiagnosticoWhatsappOutput sessao, DateTime agora)
        {
            bool atingiuOciosidade = SessaoAtingiuOciosidade(config, sessao);
            bool agendada = config.encerramentoGeral.ativo
                && HorarioAgendadoAtingido(config.encerramentoGeral, agora)
                && config.encerramentoGeral.tipos.Contains(sessao.tipoSessao);

            if (atingiuOciosidade && config.ociosidade.preservarSessao == false)
            {
                return true;
            }

            return agendada && config.encerramentoGeral.preservarSessao == false;
        }

        /// <summary>
        /// The threshold is minutosSemEnvio times 60: with 30 minutes, an idleSeconds of 1800 or
        /// more hits. Without idleSeconds, only a disconnected session whose idle block does not
        /// preserve it counts.
        /// </summary>
        private static bool SessaoAtingiuOciosidade(ConfiguracaoEncerramentoWhatsapp config, SessaoDiagnosticoWhatsappOutput sessao)
        {
            if (!config.ociosidade.ativo || !config.ociosidade.tipos.Contains(sessao.tipoSessao))
            {
                return false;
            }

            if (sessao.idleSeconds.HasValue && sessao.idleSeconds.Value >= config.ociosidade.minutosSemEnvio * 60)
            {
                return true;
            }

            return sessao.status == "DESCONECTADO" && config.ociosidade.preservarSessao == false;
        }

        /// <summary>
        /// When both triggers apply, the reason recorded is OCIOSIDADE.
        /// </summary>
        private static string MotivoEncerramento(ConfiguracaoEncerramentoWhatsapp config, SessaoDiagnosticoWhatsappOutput sessao)
        {
            bool atingiuOciosidade = SessaoAtingiuOciosidade(config, sessao);

            return atingiuOciosidade ? "OCIOSIDADE" : "AGENDADO";
        }

        /// <summary>
        /// Fires from the configured time until midnight on the listed days, comparing
        /// agora.TimeOfDay, which is UTC when agora comes from UtcNow. For example, with horario
        /// "22:00", 22:30 hits and 21:59 does not. An unparsable horario never fires.
        /// </summary>
        private static bool HorarioAgendadoAtingido(BlocoEncerramentoGeralWhatsapp config, DateTime agora)
        {
            if (config?.ativo != true || string.IsNullOrWhiteSpace(config.horario))
            {
                return false;
            }

            // DayOfWeek numbers Sunday as 0, so Sunday is remapped to 7, giving Monday 1 through
            // Sunday 7.
            int dia = agora.DayOfWeek == DayOfWeek.Sunday ? 7 : (int)agora.DayOfWeek;
            if (config.diasSemana?.Contains(dia) != true)
            {
                return false;
            }

            return TimeSpan.TryParse(config.horario, out TimeSpan horario)
                && agora.TimeOfDay >= horario;
        }

        /// <summary>
        /// Always returns Sucesso; failure of a run shows only through the erro text of output.
        /// </summary>
        private static ResultadoOperacao<ExecutarJobEncerramentoWhatsappOutput> Registrar(ExecutarJobEncerramentoWhatsappOutput output, string erro)
        {
            output.erro = erro;
            output.terminadoEm = DateTime.UtcNow;
            lock (Lock)
            {
                ultimaExecucao = output;
            }

            Historico.Salvar(output);
            return ResultadoOperacao<ExecutarJobEncerramentoWhatsappOutput>.Sucesso(output);
        }

        /// <summary>
        /// Returns the same object Registrar stored, not a copy, or null before any run.
        /// </summary>
        public static ExecutarJobEncerramentoWhatsappOutput ObterUltimaExecucao()
        {
            lock (Lock)
            {
                return ultimaExecucao;
            }
        }
    }

    public class ExecutarJobEncerramentoWhatsappOutput
    {
        public string job { get; set; }
        public DateTime iniciadoEm { get; set; }
        public DateTime terminadoEm { get; set; }
        public int avaliadas { get; set; }
        public int encerradas { get; set; }
        public int puladasPorTipo { get; set; }
        public int puladasPorPreservacao { get; set; }
        public int puladasPorEstado { get; set; }
        public int falhas { get; set; }
        public int excluidas { get; set; }
        public string erro { get; set; }
        public bool reaberturaEscalonadaAtiva { get; set; }
        public List<string> sessoesEncerradas { get; set; } = new List<string>();
        public List<string> sessoesExcluidas { get; set; } = new List<string>();
        public List<string> sessoesComFalha { get; set; } = new List<string>();
    }

    /// <summary>
    /// Its instance state is lazy; the job holds one static instance shared by all runs.
    /// </summary>
    public class HistoricoEventoSessaoWhatsapp
    {
        private const string Colecao = "whatsapp_session_events";
        private static readonly Logging.Log Log = new Logging.Log("HistoricoSessaoWhatsapp");
        private MongoDB.Driver.IMongoCollection<MongoDB.Bson.BsonDocument> colecao;
        /// <summary>
        /// Becomes true only after the collection is built, so a missing connection string leaves
        /// setup to be retried on the next call.
        /// </summary>
        private bool inicializado;

        /// <summary>
        /// Does nothing for a blank session or missing configuration. Null text fields are stored
        /// as empty strings, por is added only when a user id is given, and write errors are logged
        /// rather than thrown.
        /// </summary>
        public void Salvar(string sessao, string tipoSessao, string evento, string motivo, int? usuarioOid = null)
        {
            if (string.IsNullOrWhiteSpace(sessao) || !Configurada())
            {
                return;
            }

            try
            {
                Inicializar();
                if (colecao == null)
                {
                    return;
                }

                var documento = new MongoDB.Bson.BsonDocument
                {
                    { "_id", MongoDB.Bson.ObjectId.GenerateNewId() },
                    { "sessao", sessao },
                    { "tipoSessao", tipoSessao ?? "" },
                    { "evento", evento ?? "" },
                    { "motivo", motivo ?? "" },
                    { "ocorridoEm", DateTime.UtcNow }
                };
                if (usuarioOid.HasValue)
                {
                    documento["por"] = usuarioOid.Value;
                }
                colecao.InsertOne(documento);
            }
            catch (Exception ex)
            {
                Log.Warn("Falha ao persistir evento da sessao WhatsApp: " + ex.Message);
            }
        }

        /// <summary>
        /// Returns at most one event per session: documents come newest first, so the first one
        /// seen per session is its latest.
        /// </summary>
        public Dictionary<string, EventoSessaoWhatsapp> ObterUltimos(IEnumerable<string> sessoes)
        {
            var resultado = new Dictionary<string, EventoSessaoWhatsapp>();
            List<string> sessoesNormalizadas = (sessoes ?? Enumerable.Empty<string>())
                .Where(sessao => !string.IsNullOrWhiteSpace(sessao))
                .Distinct()
                .ToList();
            if (sessoesNormalizadas.Count == 0 || !Configurada())
            {
                return resultado;
            }

            try
            {
                Inicializar();
                if (colecao == null)
                {
                    return resultado;
                }

                var filtro = MongoDB.Driver.Builders<MongoDB.Bson.BsonDocument>.Filter.In("sessao", sessoesNormalizadas);
                var documentos = colecao.Find(filtro).Sort(MongoDB.Driver.Builders<MongoDB.Bson.BsonDocument>.Sort.Descending("ocorridoEm")).ToList();
                foreach (var documento in documentos)
                {
                    // _id is removed before deserializing because EventoSessaoWhatsapp has no
                    // property for it.
                    documento.Remove("_id");
                    EventoSessaoWhatsapp evento = MongoDB.Bson.Serialization.BsonSerializer.Deserialize<EventoSessaoWhatsapp>(documento);
                    if (!resultado.ContainsKey(evento.sessao))
                    {
                        resultado[evento.sessao] = evento;
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Warn("Falha ao ler eventos das sessoes WhatsApp: " + ex.Message);
            }

            return resultado;
        }

        /// <summary>
        /// limite is clamped to 1..500, so 0 gives 1 and 1000 gives 500. Event names from both
        /// parameters are trimmed, uppercased and de-duplicated.
        /// </summary>
        public List<EventoSessaoWhatsapp> Listar(
            int limite,
            string sessao = null,
            string tipoSessao = null,
            string evento = null,
            DateTime? desde = null,
            DateTime? ate = null,
            IEnumerable<string> eventos = null)
        {
            if (!Configurada())
            {
                return new List<EventoSessaoWhatsapp>();
            }

            int limiteNormalizado = Math.Max(1, Math.Min(limite, 500));
            List<string> eventosNormalizados = (eventos ?? Enumerable.Empty<string>())
                .Concat(string.IsNullOrWhiteSpace(evento) ? Enumerable.Empty<string>() : new[] { evento })
                .Where(item => !string.IsNullOrWhiteSpace(item))
                .Select(item => item.Trim().ToUpperInvariant())
                .Distinct(StringComparer.Ordinal)
                .ToList();
            bool filtrarEventos = eventosNormalizados.Count > 0;
            // MENSAGEM_ENVIADA events come from telemetry, not this collection, so the collection
            // is skipped when that is the only event asked for.
            bool consultarSessoes = !filtrarEventos || eventosNormalizados.Any(item => item != "MENSAGEM_ENVIADA");
            bool incluirEnvios = !filtrarEventos || eventosNormalizados.Contains("MENSAGEM_ENVIADA", StringComparer.Ordinal);
            var resultado = new List<EventoSessaoWhatsapp>();

            try
            {
                Inicializar();
                if (colecao != null && consultarSessoes)
                {
                    var filtros = new List<MongoDB.Driver.FilterDefinition<MongoDB.Bson.BsonDocument>>();
                    var builder = MongoDB.Driver.Builders<MongoDB.Bson.BsonDocument>.Filter;
                    if (!string.IsNullOrWhiteSpace(sessao))
                    {
                        // Escaping makes the session text a literal, case-insensitive substring
                        // match.
                        filtros.Add(builder.Regex("sessao", new MongoDB.Bson.BsonRegularExpression(System.Text.RegularExpressions.Regex.Escape(sessao.Trim()), "i")));
                    }
                    if (!string.IsNullOrWhiteSpace(tipoSessao))
                    {
                        filtros.Add(builder.Eq("tipoSessao", tipoSessao.Trim().ToUpperInvariant()));
                    }
                    if (filtrarEventos)
                    {
                        // Keeps MENSAGEM_ENVIADA out of the collection filter, since it is never
                        // stored there.
                        filtros.Add(builder.In("evento", eventosNormalizados.Where(item => item != "MENSAGEM_ENVIADA")));
                    }
                    if (desde.HasValue)
                    {
                        // Bounds are converted to UTC to match ocorridoEm, which is written from
                        // DateTime.UtcNow.
                        filtros.Add(builder.Gte("ocorridoEm", desde.Value.ToUniversalTime()));
                    }
                    if (ate.HasValue)
                    {
                        filtros.Add(builder.Lte("ocorridoEm", ate.Value.ToUniversalTime()));
                    }

                    var filtro = filtros.Count == 0 ? builder.Empty : builder.And(filtros);
                    var documentos = colecao.Find(filtro)
                        .Sort(MongoDB.Driver.Builders<MongoDB.Bson.BsonDocument>.Sort.Descending("ocorridoEm"))
                        .Limit(limiteNormalizado)
                        .ToList();
                    resultado.AddRange(documentos.Select(documento =>
                    {
                        documento.Remove("_id");
                        return MongoDB.Bson.Serialization.BsonSerializer.Deserialize<EventoSessaoWhatsapp>(documento);
                    }));
                }
            }
            catch (Exception ex)
            {
                // A Mongo failure is logged and telemetry results are still added below.
                Log.Warn("Falha ao listar eventos das sessoes WhatsApp: " + ex.Message);
            }

            if (incluirEnvios)
            {
                // Telemetry receives the raw tipoSessao, without the trim and uppercase applied to
                // the collection filter.
                resultado.AddRange(Telemetria.TelemetriaWhatsappMensagens.ListarEnvios(limiteNormalizado, sessao, tipoSessao, desde, ate)
                    .Select(envio => new EventoSessaoWhatsapp
                    {
                        sessao = envio.sessao,
                        tipoSessao = envio.tipoSessao,
                        evento = "MENSAGEM_ENVIADA",
                        destinatario = envio.destinatario,
                        ocorridoEm = envio.ocorridoEm
                    }));
            }

            // Each source yields up to limite items, so the merged list is trimmed again. With
            // limite 50, up to 100 are combined and the 50 newest are returned.
            return resultado
                .OrderByDescending(item => item.ocorridoEm)
                .Take(limiteNormalizado)
                .ToList();
        }

        private bool Configurada()
        {
            return !string.IsNullOrWhiteSpace(ObterConnectionString());
        }

        private void Inicializar()
        {
            if (inicializado)
            {
                return;
            }

            string connectionString = ObterConnectionString();
            if (string.IsNullOrWhiteSpace(connectionString))
            {
                return;
            }

            // Defaults to 2 seconds; values below 1 or unparsable fall back to 2. The same timeout
            // applies to connect, server selection and socket.
            var timeout = TimeSpan.FromSeconds(ObterInt("WHATSAPP_SETTINGS_MONGO_TIMEOUT_SEGUNDOS", 2, 1));
            var settings = MongoDB.Driver.MongoClientSettings.FromConnectionString(connectionString);
            settings.ConnectTimeout = timeout;
            settings.ServerSelectionTimeout = timeout;
            settings.SocketTimeout = timeout;
            var cliente = new MongoDB.Driver.MongoClient(settings);
            var baseDados = cliente.GetDatabase(ObterDatabaseName());
            colecao = baseDados.GetCollection<MongoDB.Bson.BsonDocument>(Colecao);
            inicializado = true;
        }

        private static string ObterConnectionString()
        {
            // The names are tried in this order; null means none is set, which disables the whole
            // history.
            return ObterPrimeiraVariavel(
                "WHATSAPP_SETTINGS_MONGO_CONNECTION_STRING",
                "WHATSAPP_TELEMETRIA_MONGO_CONNECTION_STRING",
                "MU_DADOS_MONGO_CONNECTION_STRING",
                "MONGO_CONNECTION_STRING");
        }

        private static string ObterDatabaseName()
        {
            // Falls back to "enterprise" when none of the names is set.
            return ObterPrimeiraVariavel(
                       "WHATSAPP_SETTINGS_MONGO_DATABASE",
                       "WHATSAPP_TELEMETRIA_MONGO_DATABASE",
                       "MU_DADOS_MONGO_DATABASE",
                       "MONGO_DATABASE")
                   ?? "enterprise";
        }

        /// <summary>
        /// Returns the first non-blank value found across the names, or null.
        /// </summary>
        private static string ObterPrimeiraVariavel(params string[] nomes)
        {
            foreach (string nome in nomes)
            {
                string valor = Env._(nome) ?? ConfigEnv.LerVariavelDoConfigEnv(nome);
                if (!string.IsNullOrWhiteSpace(valor))
                {
                    return valor;
                }
            }

            return null;
        }

        /// <summary>
        /// Returns padrao when the value is missing, unparsable or below minimo.
        /// </summary>
        private static int ObterInt(string nome, int padrao, int minimo)
        {
            string valor = Env._(nome) ?? ConfigEnv.LerVariavelDoConfigEnv(nome);
            return int.TryParse(valor, out int valorInt) && valorInt >= minimo
                ? valorInt
                : padrao;
        }
    }

    /// <summary>
    /// destinatario is filled only for MENSAGEM_ENVIADA entries built from telemetry; por only when
    /// Salvar received a user id.
    /// </summary>
    public class EventoSessaoWhatsapp
    {
        public string sessao { get; set; }
        public string tipoSessao { get; set; }
        public string evento { get; set; }
        public string motivo { get; set; }
        public int? por { get; set; }
        public string destinatario { get; set; }
        public DateTime ocorridoEm { get; set; }
    }
}
