/*
 * Records one telemetry entry per WhatsApp message and persists it to MongoDB without making the
 * caller wait for the write. Registrar stamps each record and updates an in-memory map of the
 * newest successful send per session. It then drops the record if the sink is unconfigured or the
 * circuit is open, or else places it on a bounded queue that a background task drains into the
 * sink. Repeated write failures open a circuit that pauses collection for a configured number of
 * seconds. The counters feed ObterDiagnostico, and the read methods query persisted data only when
 * the sink also implements the read interface.
 */
using System.Collections.Concurrent;
using System.Text.RegularExpressions;
using Enterprise.Logging;
using MongoDB.Driver;

namespace Enterprise.UseCases.MuWhatsapp.Telemetria;

public static class TelemetriaWhatsappMensagens
{
    public const string TipoTexto = "TEXTO";
    public const string TipoImagem = "IMAGEM";
    public const string TipoArquivo = "ARQUIVO";
    public const string ResultadoEnviado = "ENVIADO";
    public const string ResultadoFalha = "FALHA";

    /// <summary>
    /// Guards sink creation, queue creation, the workerIniciado flag and the full reset done for
    /// tests.
    /// </summary>
    private static readonly object Lock = new();
    private static readonly Log Log = new("TelemetriaWhatsapp");
    /// <summary>
    /// Newest criadoEm of ENVIADO records per session, kept only in process memory; it patches
    /// persisted summaries and is compared against external lastSentAt values.
    /// </summary>
    private static readonly ConcurrentDictionary<string, DateTime> UltimoEnvioPorSessao = new();
    /// <summary>
    /// Created lazily with the capacity from ObterLimiteFila; when it is full, TryAdd fails instead
    /// of waiting.
    /// </summary>
    private static BlockingCollection<MensagemWhatsappTelemetria> fila;
    private static IWhatsappMessagesTelemetrySink sink;
    private static bool workerIniciado;
    /// <summary>
    /// While the current UTC time is before this instant, Registrar drops records;
    /// CircuitoEstaAberto clears it lazily once it has passed.
    /// </summary>
    private static DateTime? circuitoAbertoAte;
    private static DateTime? ultimoAvisoEm;
    /// <summary>
    /// Reset to zero by a successful write and again when the circuit opens.
    /// </summary>
    private static int falhasConsecutivas;
    private static long recebidos;
    private static long enfileirados;
    private static long gravados;
    private static long descartadosPorConfig;
    private static long descartadosPorFila;
    private static long descartadosPorCircuito;
    /// <summary>
    /// Also counts exceptions thrown inside Registrar itself, because its catch goes through
    /// RegistrarFalha.
    /// </summary>
    private static long descartadosPorFalhaGravacao;
    private static string ultimoErro;

    /// <summary>
    /// The last send is recorded before the configuration and circuit checks, so the in-memory
    /// last-send map stays current even when nothing gets persisted.
    /// </summary>
    public static void Registrar(MensagemWhatsappTelemetria mensagem)
    {
        try
        {
            Interlocked.Increment(ref recebidos);
            // A default criadoEm is treated as unset and replaced with the current UTC time;
            // explicit timestamps are kept.
            mensagem.criadoEm = mensagem.criadoEm == default ? DateTime.UtcNow : mensagem.criadoEm;
            mensagem.tipoSessao ??= DerivarSessaoWhatsapp.ObterTipo(mensagem.sessao);
            RegistrarUltimoEnvio(mensagem);

            var telemetria = ObterSink();
            if (!telemetria.Configurada)
            {
                Interlocked.Increment(ref descartadosPorConfig);
                return;
            }

            if (CircuitoEstaAberto())
            {
                Interlocked.Increment(ref descartadosPorCircuito);
                return;
            }

            // Runs before TryAdd so the queue exists and has a consumer; for example, with limit
            // 1000 and 1000 records pending, the next record is dropped and counted under
            // descartadosPorFila.
            GarantirWorker();
            if (!fila.TryAdd(mensagem))
            {
                Interlocked.Increment(ref descartadosPorFila);
                AvisarAgregadoSeNecessario();
                return;
            }

            Interlocked.Increment(ref enfileirados);
        }
        catch (Exception ex)
        {
            RegistrarFalha(ex);
        }
    }

    /// <summary>
    /// Returns a point-in-time snapshot; calling CircuitoEstaAberto here can clear an expired
    /// circuit. With no sessions passed in, both lastSentAt comparison counts are zero.
    /// </summary>
    public static DiagnosticoTelemetriaWhatsappOutput ObterDiagnostico(IEnumerable<SessaoDiagnosticoWhatsappOutput> sessoes = null)
    {
        var telemetria = ObterSink();
        var circuitoAberto = CircuitoEstaAberto();
        var comparacao = CompararLastSentAt(sessoes);

        return new DiagnosticoTelemetriaWhatsappOutput
        {
            habilitada = telemetria.Configurada,
            coletando = telemetria.Configurada && !circuitoAberto,
            circuitoAberto = circuitoAberto,
            circuitoAbertoAte = circuitoAbertoAte,
            tamanhoFila = fila?.Count ?? 0,
            limiteFila = ObterLimiteFila(),
            ttlDias = telemetria.TtlDias,
            recebidos = Interlocked.Read(ref recebidos),
            enfileirados = Interlocked.Read(ref enfileirados),
            gravados = Interlocked.Read(ref gravados),
            descartadosPorConfig = Interlocked.Read(ref descartadosPorConfig),
            descartadosPorFila = Interlocked.Read(ref descartadosPorFila),
            descartadosPorCircuito = Interlocked.Read(ref descartadosPorCircuito),
            descartadosPorFalhaGravacao = Interlocked.Read(ref descartadosPorFalhaGravacao),
            sessoesComparadasLastSentAt = comparacao.totalSessoesComUltimoEnvio,
            divergenciasLastSentAt = comparacao.totalDivergencias,
            ultimoErro = ultimoErro
        };
    }

    /// <summary>
    /// Replaces the queue and zeroes every counter and timestamp; workerIniciado goes back to false
    /// so the next Registrar starts a task that reads the new queue.
    /// </summary>
    public static void DefinirSinkParaTeste(IWhatsappMessagesTelemetrySink sinkParaTeste, int? limiteFila = null)
    {
        lock (Lock)
        {
            fila = new BlockingCollection<MensagemWhatsappTelemetria>(limiteFila ?? ObterLimiteFila());
            sink = sinkParaTeste;
            workerIniciado = false;
            circuitoAbertoAte = null;
            ultimoAvisoEm = null;
            falhasConsecutivas = 0;
            recebidos = 0;
            enfileirados = 0;
            gravados = 0;
            descartadosPorConfig = 0;
            descartadosPorFila = 0;
            descartadosPorCircuito = 0;
            descartadosPorFalhaGravacao = 0;
            ultimoErro = null;
            UltimoEnvioPorSessao.Clear();
        }
    }

    /// <summary>
    /// Polls every 10 ms until the queue is empty or timeoutMs has passed, and returns true only if
    /// it emptied.
    /// </summary>
    public static bool DrenarParaTeste(int timeoutMs = 1000)
    {
        var limite = DateTime.UtcNow.AddMilliseconds(timeoutMs);
        while ((fila?.Count ?? 0) > 0 && DateTime.UtcNow < limite)
        {
            Thread.Sleep(10);
        }

        return (fila?.Count ?? 0) == 0;
    }

    /// <summary>
    /// Blank and duplicate sessions are dropped first. The persisted summary comes from the sink
    /// when it is readable and configured. The in-memory last send then wins when it is newer or
    /// when no persisted value exists, keeping the persisted monthly count. Example: persisted
    /// 10:00 with 4 sends this month and memory at 10:05 gives 10:05 with 4.
    /// </summary>
    public static IReadOnlyDictionary<string, ResumoTelemetriaSessaoWhatsapp> ObterResumoPersistido(
        IEnumerable<string> sessoes,
        DateTime? agoraUtc = null)
    {
        var listaSessoes = (sessoes ?? Enumerable.Empty<string>())
            .Where(sessao => !string.IsNullOrWhiteSpace(sessao))
            .Distinct(StringComparer.Ordinal)
            .ToList();
        var resultado = new Dictionary<string, ResumoTelemetriaSessaoWhatsapp>(StringComparer.Ordinal);
        if (listaSessoes.Count == 0) return resultado;

        var telemetria = ObterSink();
        if (telemetria is IWhatsappMessagesTelemetryReadSink sinkLeitura && telemetria.Configurada)
        {
            foreach (var item in sinkLeitura.ObterResumoPersistido(listaSessoes, agoraUtc ?? DateTime.UtcNow))
            {
                resultado[item.Key] = item.Value;
            }
        }

        foreach (var sessao in listaSessoes)
        {
            // Sessions with no in-memory entry keep their persisted summary, or stay absent if the
            // sink gave none.
            if (!UltimoEnvioPorSessao.TryGetValue(sessao, out var ultimoEnvioMemoria)) continue;
            if (resultado.TryGetValue(sessao, out var resumo)
                && resumo.ultimoEnvioAt.HasValue
                && ultimoEnvioMemoria <= resumo.ultimoEnvioAt.Value)
            {
                continue;
            }

            resultado[sessao] = new ResumoTelemetriaSessaoWhatsapp
            {
                ultimoEnvioAt = ultimoEnvioMemoria,
                enviosNoMes = resumo?.enviosNoMes ?? 0
            };
        }

        return resultado;
    }

    /// <summary>
    /// Returns an empty list when the sink cannot be read or is unconfigured, when it returns null,
    /// or when it throws; a thrown error is logged.
    /// </summary>
    public static IReadOnlyList<MensagemWhatsappHistoricoOutput> ListarEnvios(
        int limite,
        string sessao,
        string tipoSessao,
        DateTime? desde,
        DateTime? ate)
    {
        var telemetria = ObterSink();
        if (telemetria is not IWhatsappMessagesTelemetryReadSink sinkLeitura || !telemetria.Configurada)
        {
            return Array.Empty<MensagemWhatsappHistoricoOutput>();
        }

        try
        {
            return sinkLeitura.ListarEnvios(limite, sessao, tipoSessao, desde, ate)
                   ?? Array.Empty<MensagemWhatsappHistoricoOutput>();
        }
        catch (Exception ex)
        {
            Log.Warn("Falha ao consultar envios no historico WhatsApp: " + ex.Message);
            return Array.Empty<MensagemWhatsappHistoricoOutput>();
        }
    }

    /// <summary>
    /// Builds the Mongo sink lazily on first use unless DefinirSinkParaTeste already installed one.
    /// </summary>
    private static IWhatsappMessagesTelemetrySink ObterSink()
    {
        lock (Lock)
        {
            sink ??= new MongoWhatsappMessagesTelemetrySink();
            return sink;
        }
    }

    /// <summary>
    /// The flag is set under the lock before Task.Run, so concurrent Registrar calls start only one
    /// task per queue; the task is never awaited.
    /// </summary>
    private static void GarantirWorker()
    {
        lock (Lock)
        {
            fila ??= new BlockingCollection<MensagemWhatsappTelemetria>(ObterLimiteFila());
            if (workerIniciado) return;
            workerIniciado = true;
            _ = Task.Run(ProcessarFila);
        }
    }

    /// <summary>
    /// Loops forever; Take blocks while the queue is empty. Inicializar returns early once done,
    /// and each record is written as a single-item batch.
    /// </summary>
    private static void ProcessarFila()
    {
        while (true)
        {
            try
            {
                var mensagem = fila.Take();
                ObterSink().Inicializar();
                ObterSink().Gravar(new[] { mensagem });
                falhasConsecutivas = 0;
                Interlocked.Increment(ref gravados);
            }
            catch (Exception ex)
            {
                RegistrarFalha(ex);
            }
        }
    }

    /// <summary>
    /// Example with the defaults of 3 failures and 300 seconds: the third consecutive failure sets
    /// the circuit to close five minutes from now and resets the count, so three new failures are
    /// needed to open it again.
    /// </summary>
    private static void RegistrarFalha(Exception ex)
    {
        Interlocked.Increment(ref descartadosPorFalhaGravacao);
        ultimoErro = ResumirErro(ex);
        falhasConsecutivas++;

        if (falhasConsecutivas >= ObterFalhasParaAbrirCircuito())
        {
            circuitoAbertoAte = DateTime.UtcNow.AddSeconds(ObterPausaCircuitoSegundos());
            falhasConsecutivas = 0;
        }

        AvisarAgregadoSeNecessario();
    }

    /// <summary>
    /// Only records with a non-blank session and resultado ENVIADO (case-insensitive) count.
    /// AddOrUpdate keeps the later timestamp, so a record that arrives out of order never moves the
    /// value back.
    /// </summary>
    private static void RegistrarUltimoEnvio(MensagemWhatsappTelemetria mensagem)
    {
        if (string.IsNullOrWhiteSpace(mensagem?.sessao)
            || !string.Equals(mensagem.resultado, ResultadoEnviado, StringComparison.OrdinalIgnoreCase))
        {
            return;
        }

        UltimoEnvioPorSessao.AddOrUpdate(
            mensagem.sessao,
            mensagem.criadoEm,
            (_, atual) => mensagem.criadoEm > atual ? mensagem.criadoEm : atual);
    }

    /// <summary>
    /// Counts only sessions that have both an external lastSentAt and an in-memory entry. A gap
    /// over 60 seconds in either direction is a divergence, for example 10:00:00 against 10:01:30
    /// (90 s).
    /// </summary>
    private static (int totalSessoesComUltimoEnvio, int totalDivergencias) CompararLastSentAt(
        IEnumerable<SessaoDiagnosticoWhatsappOutput> sessoes)
    {
        if (sessoes == null) return (0, 0);

        var totalSessoes = 0;
        var totalDivergencias = 0;
        foreach (var sessao in sessoes)
        {
            if (sessao?.lastSentAt == null || string.IsNullOrWhiteSpace(sessao.sessao)) continue;
            if (!UltimoEnvioPorSessao.TryGetValue(sessao.sessao, out var ultimoEnvioMemoria)) continue;

            totalSessoes++;
            if (Math.Abs(sessao.lastSentAt.Value.Subtract(ultimoEnvioMemoria).TotalSeconds) > 60) totalDivergencias++;
        }

        return (totalSessoes, totalDivergencias);
    }

    /// <summary>
    /// The first call after expiry sets the field back to null, so the circuit closes without a
    /// separate timer.
    /// </summary>
    private static bool CircuitoEstaAberto()
    {
        if (circuitoAbertoAte is null) return false;
        if (DateTime.UtcNow < circuitoAbertoAte) return true;
        circuitoAbertoAte = null;
        return false;
    }

    /// <summary>
    /// Logs at most one aggregated warning every 5 minutes, using a fresh diagnostic snapshot.
    /// </summary>
    private static void AvisarAgregadoSeNecessario()
    {
        if (ultimoAvisoEm is not null && DateTime.UtcNow.Subtract(ultimoAvisoEm.Value).TotalMinutes < 5) return;
        ultimoAvisoEm = DateTime.UtcNow;
        var diag = ObterDiagnostico();
        Log.Warn(
            $"Telemetria WhatsApp com descartes agregados. config={diag.descartadosPorConfig}; fila={diag.descartadosPorFila}; circuito={diag.descartadosPorCircuito}; falha={diag.descartadosPorFalhaGravacao}; ultimoErro={diag.ultimoErro}");
    }

    private static string ResumirErro(Exception ex)
    {
        var mensagem = (ex?.Message ?? "erro desconhecido")
            .Replace("\r", " ")
            .Replace("\n", " ")
            .Trim();
        mensagem = Regex.Replace(
            mensagem,
            @"(mongodb(?:\+srv)?:\/\/[^:\s\/]+:)[^@\s]+@",
            "$1***@",
            RegexOptions.IgnoreCase);
        return mensagem.Length <= 180 ? mensagem : mensagem.Substring(0, 180);
    }

    /// <summary>
    /// For these three settings, a missing, non-numeric or below-minimum value falls back to the
    /// default; for example, "0" for the queue limit gives 1000.
    /// </summary>
    private static int ObterLimiteFila()
    {
        return ObterInt("WHATSAPP_TELEMETRIA_FILA_LIMITE", 1000, 1);
    }

    private static int ObterFalhasParaAbrirCircuito()
    {
        return ObterInt("WHATSAPP_TELEMETRIA_FALHAS_CIRCUITO", 3, 1);
    }

    private static int ObterPausaCircuitoSegundos()
    {
        return ObterInt("WHATSAPP_TELEMETRIA_PAUSA_CIRCUITO_SEGUNDOS", 300, 1);
    }

    private static int ObterInt(string nome, int padrao, int minimo)
    {
        var valor = LerVariavel(nome);
        return int.TryParse(valor, out var numero) && numero >= minimo ? numero : padrao;
    }

    /// <summary>
    /// Tries Utils.Env._ first and falls back to Utils.ConfigEnv.LerVariavelDoConfigEnv when that
    /// returns null; any exception yields null, which makes ObterInt use its default.
    /// </summary>
    private static string LerVariavel(string nome)
    {
        try
        {
            return Utils.Env._(nome) ?? Utils.ConfigEnv.LerVariavelDoConfigEnv(nome);
        }
        catch
        {
            return null;
        }
    }
}

/// <summary>
/// Configurada is true whenever any of the three connection-string variables is non-blank; TtlDias
/// defaults to 90 with a minimum of 1.
/// </summary>
public class MongoWhatsappMessagesTelemetrySink : IWhatsappMessagesTelemetrySink, IWhatsappMessagesTelemetryReadSink
{
    private const string ColecaoMensagens = "whatsapp_messages";
    private static readonly Log Log = new("TelemetriaWhatsappMongo");

    public bool Configurada => !string.IsNullOrWhiteSpace(ObterConnectionString());
    public int TtlDias => ObterInt("WHATSAPP_TELEMETRIA_TTL_DIAS", 90, 1);

    /// <summary>
    /// Set only after the collection and its indexes are ready, so an Inicializar that threw or
    /// found no connection string runs again on the next call.
    /// </summary>
    private bool inicializado;
    private MongoDB.Driver.IMongoCollection<MensagemWhatsappTelemetria> colecao;

    /// <summary>
    /// A single timeout, 2 seconds by default, is applied to connection, server selection and
    /// socket operations.
    /// </summary>
    public void Inicializar()
    {
        if (inicializado) return;

        var connectionString = ObterConnectionString();
        if (string.IsNullOrWhiteSpace(connectionString)) return;

        var timeoutConexao = TimeSpan.FromSeconds(ObterInt("WHATSAPP_TELEMETRIA_MONGO_TIMEOUT_SEGUNDOS", 2, 1));
        var settings = MongoDB.Driver.MongoClientSettings.FromConnectionString(connectionString);
        settings.ConnectTimeout = timeoutConexao;
        settings.ServerSelectionTimeout = timeoutConexao;
        settings.SocketTimeout = timeoutConexao;
        var client = new MongoDB.Driver.MongoClient(settings);
        var database = client.GetDatabase(ObterDatabaseName());
        colecao = database.GetCollection<MensagemWhatsappTelemetria>(ColecaoMensagens);
        CriarIndiceTtl();

        inicializado = true;
    }

    /// <summary>
    /// Null records are filtered out, and InsertMany is skipped when nothing remains.
    /// </summary>
    public void Gravar(IEnumerable<MensagemWhatsappTelemetria> mensagens)
    {
        if (!Configurada) return;

        Inicializar();
        var lista = mensagens.Where(mensagem => mensagem != null).ToList();
        if (lista.Count == 0) return;
        colecao.InsertMany(lista);
    }

    /// <summary>
    /// Every requested session gets an entry even if it has no documents, with a null ultimoEnvioAt
    /// and a count of 0. All ENVIADO documents for those sessions are fetched with only sessao and
    /// criadoEm, then grouped in memory. The monthly count includes only sends from midnight UTC on
    /// day 1 of agoraUtc's month onward.
    /// </summary>
    public IReadOnlyDictionary<string, ResumoTelemetriaSessaoWhatsapp> ObterResumoPersistido(IEnumerable<string> sessoes, DateTime agoraUtc)
    {
        var listaSessoes = (sessoes ?? Enumerable.Empty<string>())
            .Where(sessao => !string.IsNullOrWhiteSpace(sessao))
            .Distinct(StringComparer.Ordinal)
            .ToList();
        var resultado = listaSessoes.ToDictionary(
            sessao => sessao,
            _ => new ResumoTelemetriaSessaoWhatsapp(),
            StringComparer.Ordinal);
        if (!Configurada || listaSessoes.Count == 0) return resultado;

        try
        {
            Inicializar();
            var inicioMesUtc = new DateTime(agoraUtc.Year, agoraUtc.Month, 1, 0, 0, 0, DateTimeKind.Utc);
            var filtro = MongoDB.Driver.Builders<MensagemWhatsappTelemetria>.Filter.In(mensagem => mensagem.sessao, listaSessoes)
                & MongoDB.Driver.Builders<MensagemWhatsappTelemetria>.Filter.Eq(mensagem => mensagem.resultado, TelemetriaWhatsappMensagens.ResultadoEnviado);
            var docs = colecao.Find(filtro)
                .Project(mensagem => new MensagemWhatsappTelemetria
                {
                    sessao = mensagem.sessao,
                    criadoEm = mensagem.criadoEm
                })
                .ToList();

            foreach (var grupo in docs.GroupBy(mensagem => mensagem.sessao, StringComparer.Ordinal))
            {
                if (!resultado.TryGetValue(grupo.Key, out var resumo)) continue;
                resumo.ultimoEnvioAt = grupo.Max(mensagem => mensagem.criadoEm);
                resumo.enviosNoMes = grupo.Count(mensagem => mensagem.criadoEm.ToUniversalTime() >= inicioMesUtc);
            }
        }
        catch (Exception ex)
        {
            // On failure the entries are removed instead of left zeroed, so the caller can fill
            // sessions from its in-memory data.
            resultado.Clear();
            Log.Warn("Falha ao ler resumo persistido da telemetria WhatsApp: " + ex.Message);
        }

        return resultado;
    }

    /// <summary>
    /// Only ENVIADO records are listed, newest first. sessao matches as a case-insensitive
    /// substring with regex characters escaped, so "loja.1" matches "LOJA.1-b" but not "lojax1".
    /// tipoSessao must match exactly in upper case. limite is clamped to 1–500: 0 gives 1 and 1000
    /// gives 500.
    /// </summary>
    public IReadOnlyList<MensagemWhatsappHistoricoOutput> ListarEnvios(
        int limite,
        string sessao,
        string tipoSessao,
        DateTime? desde,
        DateTime? ate)
    {
        if (!Configurada) return Array.Empty<MensagemWhatsappHistoricoOutput>();

        Inicializar();
        // colecao stays null when Inicializar returned before creating it.
        if (colecao == null) return Array.Empty<MensagemWhatsappHistoricoOutput>();

        var builder = MongoDB.Driver.Builders<MensagemWhatsappTelemetria>.Filter;
        var filtro = new List<MongoDB.Driver.FilterDefinition<MensagemWhatsappTelemetria>>
        {
            builder.Eq(mensagem => mensagem.resultado, TelemetriaWhatsappMensagens.ResultadoEnviado)
        };

        if (!string.IsNullOrWhiteSpace(sessao))
        {
            filtro.Add(builder.Regex(
                mensagem => mensagem.sessao,
                new MongoDB.Bson.BsonRegularExpression(System.Text.RegularExpressions.Regex.Escape(sessao.Trim()), "i")));
        }

        if (!string.IsNullOrWhiteSpace(tipoSessao))
        {
            filtro.Add(builder.Eq(mensagem => mensagem.tipoSessao, tipoSessao.Trim().ToUpperInvariant()));
        }

        if (desde.HasValue) filtro.Add(builder.Gte(mensagem => mensagem.criadoEm, desde.Value.ToUniversalTime()));
        if (ate.HasValue) filtro.Add(builder.Lte(mensagem => mensagem.criadoEm, ate.Value.ToUniversalTime()));

        return colecao
            .Find(builder.And(filtro))
            .Sort(MongoDB.Driver.Builders<MensagemWhatsappTelemetria>.Sort.Descending(mensagem => mensagem.criadoEm))
            .Limit(Math.Max(1, Math.Min(limite, 500)))
            .Project(mensagem => new MensagemWhatsappHistoricoOutput
            {
                sessao = mensagem.sessao,
                tipoSessao = mensagem.tipoSessao,
                destinatario = mensagem.destinatario,
                ocorridoEm = mensagem.criadoEm
            })
            .ToList();
    }

    /// <summary>
    /// A TTL index is created only if no single-field ascending criadoEm index with
    /// expireAfterSeconds exists, so changing TtlDias later leaves an existing index untouched. The
    /// compound index is requested on every initialization and serves the sessao/resultado filters
    /// and the newest-first sort.
    /// </summary>
    private void CriarIndiceTtl()
    {
        var indices = colecao.Indexes.List().ToList();
        var existeIndiceCriadoEm = indices.Any(indice =>
            indice.TryGetValue("key", out var chave)
            && chave.IsBsonDocument
            && chave.AsBsonDocument.ElementCount == 1
            && chave.AsBsonDocument.TryGetValue("criadoEm", out var valorCriadoEm)
            && valorCriadoEm.ToInt32() == 1
            && indice.TryGetValue("expireAfterSeconds", out _));

        if (!existeIndiceCriadoEm)
        {
            var indiceCriadoEm = MongoDB.Driver.Builders<MensagemWhatsappTelemetria>.IndexKeys.Ascending(mensagem => mensagem.criadoEm);
            var optionsCriadoEm = new MongoDB.Driver.CreateIndexOptions { Name = "ttl_whatsapp_messages_criadoEm", ExpireAfter = TimeSpan.FromDays(TtlDias) };
            colecao.Indexes.CreateOne(new MongoDB.Driver.CreateIndexModel<MensagemWhatsappTelemetria>(indiceCriadoEm, optionsCriadoEm));
        }

        var indiceSessao = MongoDB.Driver.Builders<MensagemWhatsappTelemetria>.IndexKeys
            .Ascending(mensagem => mensagem.sessao)
            .Ascending(mensagem => mensagem.resultado)
            .Descending(mensagem => mensagem.criadoEm);
        colecao.Indexes.CreateOne(new MongoDB.Driver.CreateIndexModel<MensagemWhatsappTelemetria>(indiceSessao, new MongoDB.Driver.CreateIndexOptions
        {
            Name = "sessao_resultado_criadoEm"
        }));

    }

    /// <summary>
    /// Returns the first non-blank value in the order listed, or null when all three are blank.
    /// </summary>
    private static string ObterConnectionString()
    {
        return ObterPrimeiraVariavel(
            "WHATSAPP_TELEMETRIA_MONGO_CONNECTION_STRING",
            "MU_DADOS_MONGO_CONNECTION_STRING",
            "MONGO_CONNECTION_STRING");
    }

    /// <summary>
    /// Uses "enterprise" when none of the three database variables is set.
    /// </summary>
    private static string ObterDatabaseName()
    {
        return ObterPrimeiraVariavel(
            "WHATSAPP_TELEMETRIA_MONGO_DATABASE",
            "MU_DADOS_MONGO_DATABASE",
            "MONGO_DATABASE") ?? "enterprise";
    }

    private static string ObterPrimeiraVariavel(params string[] nomes)
    {
        foreach (var nome in nomes)
        {
            var valor = LerVariavel(nome);
            if (!string.IsNullOrWhiteSpace(valor)) return valor;
        }

        return null;
    }

    private static int ObterInt(string nome, int padrao, int minimo)
    {
        var valor = LerVariavel(nome);
        return int.TryParse(valor, out var numero) && numero >= minimo ? numero : padrao;
    }

    private static string LerVariavel(string nome)
    {
        try
        {
            return Utils.Env._(nome) ?? Utils.ConfigEnv.LerVariavelDoConfigEnv(nome);
        }
        catch
        {
            return null;
        }
    }
}
