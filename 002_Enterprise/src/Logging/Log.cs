/*
 * Collects log entries from any number of Log instances into one process-wide queue. A background
 * thread, started by the static constructor, drains that queue and appends each entry to a file
 * chosen from the runtime environment, also echoing it to the console. Each instance stamps its
 * module, tags and flags onto every entry it queues. Performance timing keeps nested stopwatches
 * per thread in a shared dictionary, and PerformanceStart and PerformanceEnd must pair up
 * innermost-first on the same thread. AguardarFilaZerarESair closes the queue and waits a bounded
 * time for pending entries to be written.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using Enterprise.Fox.UseCases;
using System.Linq;
using Enterprise.Utils;
using Enterprise.DB;
using System.Threading;
using Enterprise.Fox;

namespace Enterprise.Logging
{
    /// <summary>
    /// One queued entry. DataHora is set when the entry is constructed, so the written timestamp is
    /// the moment the entry was created, not the moment the writer thread reached it.
    /// </summary>
    public class LogData
    {
        public string Mensagem { get; set; }
        public bool UsarModuloComoNomeArquivo { get; set; }
        public string Modulo { get; set; }
        public string[] Tags { get; set; }
        public string TipoLog { get; set; }
        public DateTime DataHora { get; set; }
        public bool EnviarParaSaidaPadrao { get; set; }

        public LogData()
        {
            DataHora = DateTime.Now;
        }
    }

    /// <summary>
    /// Holds the stopwatch of one open measurement stored in TagsMedicaoPerformance.
    /// </summary>
    public class DadosMedicaoPerformance
    {
        public Stopwatch? Stopwatch { get; set; }
    }

    public class Log
    {
        public string Modulo { get; set; } = null!;
        public string[] Tags { get; set; } = null!;
        public bool UsarModuloComoNomeArquivo { get; set; } = false;
        public bool EnviarParaSaidaPadrao { get; set; } = false;
        // Se falsos, mensagens nulas / vazias não são registradas.
        public bool PermitirValoresNulos { get; set; } = true;
        public bool PermitirValoresVazios { get; set; } = true;

        private static bool InterromperEscritaDeLogs { get; set; }

        private static Thread ThreadEscritaLogs { get; set; }
        /// <summary>
        /// Shared by every Log instance: EnfileirarLog adds entries, and the single writer thread
        /// started in the static constructor consumes them.
        /// </summary>
        private static BlockingCollection<LogData> MessageQueue { get; set; } = new BlockingCollection<LogData>();

        /// <summary>
        /// Open measurements per managed thread id, each keyed by (level, tag). The level is one
        /// more than the number of measurements already open on that thread when the measurement
        /// starts.
        /// </summary>
        private static ConcurrentDictionary<
            int,
            ConcurrentDictionary<(int Nivel, string Tag), DadosMedicaoPerformance>
        > TagsMedicaoPerformance { get; set; } = new ConcurrentDictionary<int, ConcurrentDictionary<(int Nivel, string Tag), DadosMedicaoPerformance>>();

        /// <summary>
        /// CompleteAdding makes later EnfileirarLog calls return without queuing and lets the
        /// writer loop finish once the queue is empty. Join waits at most 30 seconds; because the
        /// writer is a background thread, entries still pending after that are not written if the
        /// process exits.
        /// </summary>
        public static void AguardarFilaZerarESair()
        {
            InterromperEscritaDeLogs = true;
            MessageQueue.CompleteAdding();
            ThreadEscritaLogs.Join(TimeSpan.FromSeconds(30));
        }

        public Log(
            string modulo,
            string[]? tags = null,
            bool usarModuloComoNomArquivo = false,
            bool enviarParaSaidaPadrao = false,
            string? metodo = null,
            bool permitirValoresNulos = true,
            bool permitirValoresVazios = true
        )
        {
            Modulo = modulo;
            // O método informado entra como mais uma tag das linhas de log.
            Tags = (tags ?? new string[] { }).Concat(metodo is null ? new string[] { } : new[] { metodo }).ToArray();
            PermitirValoresNulos = permitirValoresNulos;
            PermitirValoresVazios = permitirValoresVazios;
            UsarModuloComoNomeArquivo = usarModuloComoNomArquivo;
            EnviarParaSaidaPadrao = enviarParaSaidaPadrao;
        }

        /// <summary>
        /// Runs once, before the first use of Log, and starts the only consumer of MessageQueue.
        /// GetConsumingEnumerable blocks while the queue is empty and ends after CompleteAdding
        /// once everything is drained.
        /// </summary>
        static Log()
        {
            ThreadEscritaLogs = new Thread(() =>
            {
                foreach (var item in MessageQueue.GetConsumingEnumerable())
                {
                    var sucesso = false;
                    var maximoDeTentativas = 20;
                    var intervaloEmMilisegundosEntreTentativas = 1000;
                    var tentativa = 0;
                    // Each entry gets up to 21 attempts (tentativa 0 through 20) with a 1 s pause
                    // after each failure, then it is dropped. One entry that keeps failing holds
                    // up every entry behind it for about 21 s.
                    while (!sucesso && tentativa <= maximoDeTentativas)
                    {
                        try
                        {
                            EscreverNoArquivo(item);
                            sucesso = true;
                        }
                        catch (Exception)
                        {
                            sucesso = false;
                            tentativa++;
                            Thread.Sleep(intervaloEmMilisegundosEntreTentativas);
                        }
                    }
                }
            });
            // A background thread does not keep the process alive, which is why
            // AguardarFilaZerarESair exists to drain the queue before exit.
            ThreadEscritaLogs.IsBackground = true;
            ThreadEscritaLogs.Start();
        }

        /// <summary>
        /// Debug, Error, Warn, Info and Performance differ only in TipoLog; each copies this
        /// instance's module, tags and flags into a new entry.
        /// </summary>
        public void Debug(string message)
        {
            EnfileirarLog(new LogData
            {
                Mensagem = message,
                Modulo = Modulo,
                Tags = Tags,
                UsarModuloComoNomeArquivo = UsarModuloComoNomeArquivo,
                TipoLog = "DEBUG",
                EnviarParaSaidaPadrao = EnviarParaSaidaPadrao
            });
        }

        public void Error(string message)
        {
            EnfileirarLog(new LogData
            {
                Mensagem = message,
                Modulo = Modulo,
                Tags = Tags,
                UsarModuloComoNomeArquivo = UsarModuloComoNomeArquivo,
                TipoLog = "ERROR",
                EnviarParaSaidaPadrao = EnviarParaSaidaPadrao
            });
        }

        public void Warn(string message)
        {
            EnfileirarLog(new LogData
            {
                Mensagem = message,
                Modulo = Modulo,
                Tags = Tags,
                UsarModuloComoNomeArquivo = UsarModuloComoNomeArquivo,
                TipoLog = "WARN",
                EnviarParaSaidaPadrao = EnviarParaSaidaPadrao
            });
        }

        public void Info(string message)
        {
            EnfileirarLog(new LogData
            {
                Mensagem = message,
                Modulo = Modulo,
                Tags = Tags,
                UsarModuloComoNomeArquivo = UsarModuloComoNomeArquivo,
                TipoLog = "INFO",
                EnviarParaSaidaPadrao = EnviarParaSaidaPadrao
            });
        }

        public void Performance(string message)
        {
            EnfileirarLog(new LogData
            {
                Mensagem = message,
                Modulo = Modulo,
                Tags = Tags,
                UsarModuloComoNomeArquivo = UsarModuloComoNomeArquivo,
                TipoLog = "PERFORMANCE",
                EnviarParaSaidaPadrao = EnviarParaSaidaPadrao
            });
        }

        /// <summary>
        /// Starts a timer nested under those already open on the calling thread. Example: with
        /// (1,"total") open, PerformanceStart("consulta") adds (2,"consulta").
        /// </summary>
        public void PerformanceStart(string tag)
        {
            var threadId = Thread.CurrentThread.ManagedThreadId;
            // If another TryAdd wins the race, the existing dictionary stays in place, so the
            // TryGetValue below still finds one.
            if (!TagsMedicaoPerformance.ContainsKey(threadId))
            {
                TagsMedicaoPerformance.TryAdd(
                    threadId,
                    new ConcurrentDictionary<(int Nivel, string Tag), DadosMedicaoPerformance>()
                );
            }

            ConcurrentDictionary<
                (int Nivel, string Tag),
                DadosMedicaoPerformance
            >? medicoes;
            TagsMedicaoPerformance.TryGetValue(
                threadId,
                out medicoes
            );

            var nivelAtual = medicoes!.Keys.Count + 1;
            var chave = (Nivel: nivelAtual, Tag: tag);
            // If that key is already present, no timer starts and a WARN entry is queued instead.
            if (!medicoes.ContainsKey(chave))
            {
                var stopwatch = new Stopwatch();
                stopwatch.Start();
                medicoes.TryAdd(
                    chave,
                    new DadosMedicaoPerformance { Stopwatch = stopwatch }
                );
                return;
            }
            EnfileirarLog(new LogData
            {
                Mensagem = $"Tag {chave.Tag} para nivel {chave.Nivel} ja esta em uso",
                Modulo = Modulo,
                Tags = Tags,
                UsarModuloComoNomeArquivo = UsarModuloComoNomeArquivo,
                TipoLog = "WARN"
            });
        }

        /// <summary>
        /// Closes the innermost open measurement of the calling thread and queues a PERFORMANCE
        /// entry with its elapsed time.
        /// </summary>
        public void PerformanceEnd(string tag)
        {
            ConcurrentDictionary<
                (int Nivel, string Tag),
                DadosMedicaoPerformance
            >? medicoes = null;
            var threadId = Thread.CurrentThread.ManagedThreadId;
            if (TagsMedicaoPerformance.TryGetValue(
                threadId,
                out medicoes
            ))
            {
                // The level is the current count of open measurements, so only the most recently
                // started one can be ended. With (1,"a") and (2,"b") open, PerformanceEnd("b")
                // removes (2,"b"); calling PerformanceEnd("a") first looks for (2,"a") and warns.
                var nivelAtual = medicoes!.Keys.Count;
                var chave = (Nivel: nivelAtual, Tag: tag);
                DadosMedicaoPerformance? medicao = null;
                if (!medicoes.TryRemove(
                    chave,
                    out medicao
                ))
                {
                    EnfileirarLog(new LogData
                    {
                        Mensagem = $"Falha ao tentar remover chave {chave}",
                        Modulo = Modulo,
                        Tags = Tags,
                        UsarModuloComoNomeArquivo = UsarModuloComoNomeArquivo,
                        TipoLog = "WARN"
                    });
                    return;
                }
                medicao!.Stopwatch!.Stop();
                // The message carries the thread id, the nesting level and the elapsed
                // milliseconds formatted by ObterLeituraFacilParaTempoDecorrido, followed by the
                // tag after two tabs.
                EnfileirarLog(new LogData
                {
                    Mensagem = $"<T{threadId}> <N{nivelAtual}> {ObterLeituraFacilParaTempoDecorrido.Obter(medicao.Stopwatch.ElapsedMilliseconds)}\t\t{tag}",
                    Modulo = Modulo,
                    Tags = Tags,
                    UsarModuloComoNomeArquivo = UsarModuloComoNomeArquivo,
                    TipoLog = "PERFORMANCE"
                });

                // Drops the thread's dictionary once its last measurement closes; the next
                // PerformanceStart on that thread id creates a fresh one at level 1.
                if (medicoes.Keys.Count == 0)
                {
                    TagsMedicaoPerformance.TryRemove(threadId, out var _);
                }
            }
            else
            {
                EnfileirarLog(new LogData
                {
                    Mensagem = $"Medicoes para thread {threadId} nao encontradas",
                    Modulo = Modulo,
                    Tags = Tags,
                    UsarModuloComoNomeArquivo = UsarModuloComoNomeArquivo,
                    TipoLog = "WARN"
                });
            }
        }

        /// <summary>
        /// Restarts every open stopwatch of the calling thread. Stopwatch.Start resumes from the
        /// accumulated time, so time spent between InterromperMedicoesDePerformance and this call
        /// is excluded.
        /// </summary>
        public void ContinuarMedicoesDePerformance()
        {
            var threadId = Thread.CurrentThread.ManagedThreadId;
            ConcurrentDictionary<
                (int Nivel, string Tag),
                DadosMedicaoPerformance
            >? medicoes = null;
            if (TagsMedicaoPerformance.TryGetValue(
                threadId,
                out medicoes
            ))
            {
                EnfileirarLog(new LogData
                {
                    Mensagem = $"Retomando medicoes de performance para thread {threadId}",
                    Modulo = Modulo,
                    Tags = Tags,
                    UsarModuloComoNomeArquivo = UsarModuloComoNomeArquivo,
                    TipoLog = "INFO"
                });
                foreach (var chave in medicoes.Keys)
                {
                    var medicao = medicoes[chave];
                    medicao!.Stopwatch!.Start();
                }
            }
            else
            {
                EnfileirarLog(new LogData
                {
                    Mensagem = $"Nao foi possivel encontrar medicoes de performance para thread {threadId} para continuar",
                    Modulo = Modulo,
                    Tags = Tags,
                    UsarModuloComoNomeArquivo = UsarModuloComoNomeArquivo,
                    TipoLog = "WARN"
                });
            }
        }

        /// <summary>
        /// Pauses every open stopwatch of the calling thread without removing it; it is meant to
        /// pair with ContinuarMedicoesDePerformance.
        /// </summary>
        public void InterromperMedicoesDePerformance()
        {
            var threadId = Thread.CurrentThread.ManagedThreadId;
            ConcurrentDictionary<
                (int Nivel, string Tag),
                DadosMedicaoPerformance
            >? medicoes = null;
            if (TagsMedicaoPerformance.TryGetValue(
                threadId,
                out medicoes
            ))
            {
                EnfileirarLog(new LogData
                {
                    Mensagem = $"Interrompendo medicoes de performance para thread {threadId}",
                    Modulo = Modulo,
                    Tags = Tags,
                    UsarModuloComoNomeArquivo = UsarModuloComoNomeArquivo,
                    TipoLog = "INFO"
                });
                foreach (var chave in medicoes.Keys)
                {
                    var medicao = medicoes[chave];
                    medicao!.Stopwatch!.Stop();
                }
            }
            else
            {
                EnfileirarLog(new LogData
                {
                    Mensagem = $"Não foi possível encontrar medicoes de performance para thread {threadId} para interromper",
                    Modulo = Modulo,
                    Tags = Tags,
                    UsarModuloComoNomeArquivo = UsarModuloComoNomeArquivo,
                    TipoLog = "WARN"
                });
            }
        }

        /// <summary>
        /// Every entry from an instance passes through here. A closed queue is checked first, so
        /// entries logged after AguardarFilaZerarESair are silently discarded.
        /// </summary>
        private void EnfileirarLog(LogData logData)
        {   
            if (MessageQueue.IsAddingCompleted)
            {
                return;
            }
            // Filtering depends on this instance's flags: with PermitirValoresNulos false, a null
            // message is skipped; with PermitirValoresVazios false, "" is skipped, but whitespace
            // is still logged.
            if ((!PermitirValoresNulos && logData.Mensagem == null) || (!PermitirValoresVazios && logData.Mensagem == string.Empty))
            {
                return;
            }
            // CompleteAdding can happen between the check above and Add, which then throws
            // InvalidOperationException; that exception is swallowed so logging does not throw to
            // the caller.
            try
            {
                MessageQueue.Add(logData);
            }
            catch(InvalidOperationException)
            {

            }
        }

        /// <summary>
        /// Each Tap overload logs a value at DEBUG and returns it unchanged, so it can wrap an
        /// expression inline. The Func overloads call fn exactly once, before logging.
        /// </summary>
        public T Tap<T>(Func<T> fn)
        {
            T value = fn();
            Debug($"{value}");
            return value;
        }

        public T Tap<T>(string message, Func<T> fn)
        {
            T value = fn();
            Debug($"{message} {value}");
            return value;
        }

        public T Tap<T>(T value)
        {
            Debug($"{value}");
            return value;
        }

        public T Tap<T>(string message, T value)
        {
            Debug($"{message} {value}");
            return value;
        }

        /// <summary>
        /// Runs only on the writer thread. Any exception here reaches the retry loop in the static
        /// constructor, which repeats the whole method, including file name resolution.
        /// </summary>
        private static void EscreverNoArquivo(LogData logData)
        {
            // Tags are joined with spaces inside brackets: {"A","B"} aggregates to " A B",
            // Substring(1) drops the leading space, giving "[A B]". No tags gives "[]".
            Func<string> obterTagsParaNomeLog = () =>
                (logData.Tags ?? new string[] { }).Any()
                    ? $"[{(logData.Tags ?? new string[] { }).Aggregate("", (acc, cur) => $"{acc} {cur}").Substring(1)}]"
                    : $"[]";
            // The file name is chosen in this order: the module name when the entry asks for it;
            // the dated shared file inside a container or when USAR_ARQUIVO_LOG_UNICO is "S"; in
            // DLL mode, program name, PID, application session and date, ending in ".SQL.log" for
            // module LogSQLFox; otherwise the dated shared file.
            Func<string> obterNomeArquivo = () =>
            {
                var defaultLogName = $"Enterprise-{DateTime.Now.ToString("yyyy-MM-dd")}.log";
                if (logData.UsarModuloComoNomeArquivo)
                    return logData.Modulo;
                else if (ObterAmbienteDeExecucao.EstaEmContainer() || ConfigEnv.LerVariavelDoConfigEnv("USAR_ARQUIVO_LOG_UNICO") == "S")
                    return defaultLogName;
                else if (ObterAmbienteDeExecucao.EstaComoDll())
                {
                    var nomePrograma = new ControleDadosFox().ObterNomePrograma();
                    // An empty program name is replaced so the prefix never starts with "-PID_".
                    if(String.IsNullOrEmpty(nomePrograma)) nomePrograma = "PROGRAMA_INDETERMINADO";
                    var controleDeDados = new ControleDadosFox();
                    var pid = controleDeDados.ObterPId();
                    var fox_client_id = controleDeDados.ObterSessaoAplicativo();
                    var prefixo = $"{nomePrograma}-PID_{pid}-SA_{fox_client_id}-{DateTime.Now.ToString("yyyy-MM-dd")}";
                    return logData.Modulo == "LogSQLFox"? prefixo + ".SQL.log" : prefixo + ".log";
                }
                else
                    return defaultLogName;
            };

            var nomeArquivo = obterNomeArquivo();

            var ambiente = ObterAmbienteDeExecucao._();

            var controleDados = new ControleDadosFox();

            // DLL log folder: the base directory (or the temp path when it is empty), then LOG,
            // then the station name only for remote sessions with a known station, then the date;
            // it is created if missing.
            Func<string> resolverCaminhoLogsDLL = () =>
            {
                var dirBase = !String.IsNullOrEmpty(controleDados.ObterDiretorioBase()) ? controleDados.ObterDiretorioBase() : Path.GetTempPath();
                var caminhoLog = Path.Combine (
                    dirBase,
                    "LOG",
                    controleDados.EhSessaoRemota() && !String.IsNullOrEmpty(controleDados.ObterNomeDaEstacao()) ? controleDados.ObterNomeDaEstacao() : "",
                    DateTime.Now.ToString("yyyy-MM-dd")
                );
                if (!Directory.Exists(caminhoLog))
                {
                    Directory.CreateDirectory(caminhoLog);
                }
                return caminhoLog;
            };

            // Outside DLL mode every entry goes under the fixed /logs directory.
            var caminhoLogs = ambiente == Ambiente.DLL ? resolverCaminhoLogsDLL() : $"/logs";

            if (String.IsNullOrEmpty(caminhoLogs))
                return;

            if (!Directory.Exists(caminhoLogs))
            {
                Directory.CreateDirectory(caminhoLogs);
            }

            var caminhoCompleto = Path.Combine(caminhoLogs, nomeArquivo);

            // Line layout: type, timestamp to milliseconds, module (left blank when the module is
            // already the file name), bracketed tags, and message, ending with "\n".
            var conteudo =
                $"{logData.TipoLog} {logData.DataHora.ToString("yyyy-MM-dd HH:mm:ss.fff")} {(logData.UsarModuloComoNomeArquivo? "" : logData.Modulo)} {obterTagsParaNomeLog()} {logData.Mensagem}\n";
            File.AppendAllText(caminhoCompleto, conteudo);
            // Every written line is also echoed to the console.
            Console.WriteLine(conteudo);
        }
    }
}
