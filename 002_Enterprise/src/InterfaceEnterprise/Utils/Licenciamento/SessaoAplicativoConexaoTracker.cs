/*
 * Keeps an in-memory two-way map between application session ids and SignalR connection ids, plus
 * the time of the last connect or disconnect for each session. Adding and removing a connection
 * update all three dictionaries. They lock on the session's HashSet, because the sets themselves
 * are not thread-safe while the ConcurrentDictionary wrappers are. RemoverSessaoAplicativo drops a
 * session entirely. ObterSessoesPossivelmenteZumbis uses the last-update time, the live connection
 * count and the configured seconds limit together to report sessions left without connections.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

namespace Enterprise.Utils.Licenciamento
{
    public class SessaoAplicativoConexaoTracker : ISessaoAplicativoConexaoTracker
    {
        // Armazena: OID da sessão do aplicativo => Conjunto de IDs das conexões
        private readonly ConcurrentDictionary<int, HashSet<string>> _conexoesPorSessao;

        // Armazena: ConnectionId => OID da sessão do aplicativo
        private readonly ConcurrentDictionary<string, int> _sessaoPorConexao;

        // Armazena o último momento em que houve uma atividade relacionada a esta sessão (conexão, desconexão, etc.)
        private readonly ConcurrentDictionary<int, DateTime> _ultimaAtualizacaoPorSessao;

        // Tempo limite sem conexões para considerar uma sessão possivelmente zumbi
        private readonly int _tempoExpiracaoSessoesAplicativoSemConexoes;
        /// <summary>
        /// The limit is in seconds, since SessaoEstourouTimeout compares it to TotalSeconds. Zero
        /// or a negative value throws.
        /// </summary>
        public SessaoAplicativoConexaoTracker(int tempoExpiracaoSessoesAplicativoSemConexoes)
        {
            if (tempoExpiracaoSessoesAplicativoSemConexoes <= 0)
                throw new ArgumentOutOfRangeException(nameof(tempoExpiracaoSessoesAplicativoSemConexoes), "Timeout de expiração de sessões deve ser maior que zero.");

            _conexoesPorSessao = new ConcurrentDictionary<int, HashSet<string>>();
            _sessaoPorConexao = new ConcurrentDictionary<string, int>();
            _ultimaAtualizacaoPorSessao = new ConcurrentDictionary<int, DateTime>();
            _tempoExpiracaoSessoesAplicativoSemConexoes = tempoExpiracaoSessoesAplicativoSemConexoes;
        }
        /// <summary>
        /// Reuses the session's set or creates one. Adding the same connection id twice leaves the
        /// set unchanged and only refreshes the timestamp.
        /// </summary>
        public void AdicionarConexao(int oidSessaoAplicativo, string connectionId)
        {
            if (!_conexoesPorSessao.TryGetValue(oidSessaoAplicativo, out var conexoes))
            {
                conexoes = new HashSet<string>();
                _conexoesPorSessao.TryAdd(oidSessaoAplicativo, conexoes);
            }

            lock (conexoes)
            {
                conexoes.Add(connectionId);
                _sessaoPorConexao[connectionId] = oidSessaoAplicativo;
                // Every time in this class comes from DateTime.Now, so all comparisons stay in the
                // same local clock.
                _ultimaAtualizacaoPorSessao[oidSessaoAplicativo] = DateTime.Now;
            }
        }
        /// <summary>
        /// An unknown connection id returns silently. The session keeps an empty set and gets a
        /// fresh timestamp, which is what later lets it be reported as a possible zombie.
        /// </summary>
        public void RemoverConexaoPorConnectionId(string connectionId)
        {
            if (!_sessaoPorConexao.TryRemove(connectionId, out var sessao))
                return;

            if (!_conexoesPorSessao.TryGetValue(sessao, out var conexoes))
                return;

            lock (conexoes)
            {
                conexoes.Remove(connectionId);
                _ultimaAtualizacaoPorSessao[sessao] = DateTime.Now;
            }
        }
        public void RemoverSessaoAplicativo(int oidSessaoAplicativo)
        {
            if (_conexoesPorSessao.TryRemove(oidSessaoAplicativo, out var conexoes))
            {
                lock (conexoes)
                {
                    foreach (var conn in conexoes)
                        _sessaoPorConexao.TryRemove(conn, out _);
                }
            }

            // This second pass removes reverse entries pointing at this session that the session's
            // set did not contain, so no connection id keeps mapping to a dropped session.
            var conexoesNaoCaptadasAnteriormente = _sessaoPorConexao
                .Where(kv => kv.Value == oidSessaoAplicativo)
                .Select(kv => kv.Key)
                .ToList();

            foreach (var conn in conexoesNaoCaptadasAnteriormente)
                _sessaoPorConexao.TryRemove(conn, out _);

            _ultimaAtualizacaoPorSessao.TryRemove(oidSessaoAplicativo, out _);
        }


        /// <summary>
        /// A session is returned only when all three tests hold: its last update is older than now
        /// minus tempoStale, its set has zero connections, and more seconds than the constructor's
        /// limit have passed. Example: with tempoStale 60 s and a limit of 300 s, a session emptied
        /// 120 s ago passes the first two tests but not the third. It is returned only after 300 s.
        /// </summary>
        public List<int> ObterSessoesPossivelmenteZumbis(TimeSpan tempoStale)
        {
            var limite = DateTime.Now - tempoStale;

            return _ultimaAtualizacaoPorSessao
                .Where(kv =>
                                kv.Value < limite &&
                                NumeroDeConexoesAtivas(kv.Key) == 0 &&
                                SessaoEstourouTimeout(kv.Key))
                .Select(kv => kv.Key)
                .ToList();
        }

        private int NumeroDeConexoesAtivas(int oidSessaoAplicativo)
        {
            if (!_conexoesPorSessao.TryGetValue(oidSessaoAplicativo, out var conexoes))
                return 0;

            lock (conexoes)
            {
                return conexoes.Count;
            }
        }

        private bool SessaoEstourouTimeout(int oidSessaoAplicativo)
        {
            if (!_ultimaAtualizacaoPorSessao.TryGetValue(oidSessaoAplicativo, out var ultimaAtualizacao))
                return true; // se não temos mais a última atividade registrada, considera zumbi

            var timeSpanDesdeUltimaAtualizacao = DateTime.Now - ultimaAtualizacao;

            double segundosSemSinais = timeSpanDesdeUltimaAtualizacao.TotalSeconds;
            return segundosSemSinais > _tempoExpiracaoSessoesAplicativoSemConexoes;
        }

        /// <summary>
        /// Built from the connection map, so a session with no remaining connections is not listed
        /// even though its timestamp is still held.
        /// </summary>
        public List<int> ObterTodasSessoes()
        {
            return _sessaoPorConexao.Values.Distinct().ToList();
        }

        public int ObterTotalConexoes(int sessao)
        {
            // Counts by a linear scan of the reverse map rather than reading the session's set.
            return _sessaoPorConexao.Count(x => x.Value == sessao);
        }

        /// <summary>
        /// An unknown session yields default(DateTime), which is DateTime.MinValue.
        /// </summary>
        public DateTime ObterUltimaAtualizacao(int sessao)
        {
            _ultimaAtualizacaoPorSessao.TryGetValue(sessao, out var date);
            return date;
        }
    }

}
