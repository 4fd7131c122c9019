/*
 * Validates user tokens against TokenUsuario rows, caching the session OID for each valid token in
 * a process-wide MemoryCache. Executar rejects blank tokens and answers from the cache on a
 * qualifying hit. Otherwise it runs a compiled EF query for a matching unexpired row, then caches
 * the session OID for a TTL read once from an environment variable. A reverse index maps each
 * session OID to its cache keys, so InvalidarCacheSessaoAplicativo can evict all of a session's
 * entries. The eviction callback keeps that index in step as entries expire or are removed.
 */
using System.Collections.Concurrent;
using Enterprise.DB;
using Enterprise.Models;
using Enterprise.UseCases.Erros;
using Enterprise.Utils;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.DependencyInjection;
using System.Linq.Expressions;

namespace Enterprise.UseCases.Usuario
{
    public class ValidarToken:IValidarToken
    {
        /// <summary>
        /// Static, so cached validations are shared by every instance and last for the life of the
        /// process.
        /// </summary>
        private static readonly MemoryCache _cache = new(new MemoryCacheOptions());
        /// <summary>
        /// Reverse index from session OID to the cache keys stored for it; the inner dictionary is
        /// used as a concurrent set and its byte values are ignored.
        /// </summary>
        private static readonly ConcurrentDictionary<int, ConcurrentDictionary<string, byte>> _chavesCachePorSessaoAplicativo = new();
        private static readonly object _cacheTtlLock = new();
        /// <summary>
        /// Null until the first read; written only under _cacheTtlLock.
        /// </summary>
        private static int? _cacheTtlEmSegundos;
        /// <summary>
        /// Compiled once and reused. It returns the SessaoAplicativo of the first row whose Hash
        /// equals the token and whose Expiracao is null (never expires) or not earlier than the
        /// current local time. It returns null when no row matches.
        /// </summary>
        private static readonly Func<EnterpriseDBContext, string, int, int?> _obterSessaoAplicativoParaTokenValido = EF.CompileQuery(
            (EnterpriseDBContext dbContext, string token, int cacheTtlEmSegundos) =>
                dbContext.
                Set<TokenUsuario>()
                .Where(x => x.Hash == token)
                .Where(x => !x.Expiracao.HasValue || x.Expiracao.Value >= DateTime.Now)
                .Select(x => (int?)x.SessaoAplicativo)
                .FirstOrDefault()
        );

        /// <summary>
        /// Builds the failed result for blank and invalid tokens: code E000A, with the given text
        /// in %mensagem.
        /// </summary>
        private ResultadoOperacao<bool> mensagemderro(string mensagem)
        {
            return new ResultadoOperacao<bool>
            {
                Resultado = false,
                Status = StatusOperacao.ERRO,
                Erro = new()
                {
                    CodigoErro = "E000A",
                    Mensagem = new ObterMensagemErro().Executar("E000A", new() { { "%mensagem", mensagem } }),
                }
            };
        }

        private static string _ObterChaveCache(string token)
        {
            // A null token gets a key ending in "null", but Executar rejects such a token before
            // any cache read or write.
            return $"validar-token:{token ?? "null"}";
        }

        /// <summary>
        /// Shortens a token for logging. Null and blank tokens get fixed labels, and trimmed tokens
        /// of up to 16 characters are kept whole. Longer ones keep only the first and last 8
        /// characters, so a 40-character token becomes 8 characters, "...", then 8 characters.
        /// </summary>
        private static string _ObterTokenParaLog(string? token)
        {
            if (token == null)
            {
                return "nao-informado";
            }

            var tokenNormalizado = token.Trim();
            if (tokenNormalizado.Length == 0)
            {
                return "vazio";
            }

            const int tamanhoLimite = 16;
            if (tokenNormalizado.Length <= tamanhoLimite)
            {
                return tokenNormalizado;
            }

            return $"{tokenNormalizado[..8]}...{tokenNormalizado[^8..]}";
        }

        private static void _RegistrarChaveDaSessaoAplicativo(int oidSessaoAplicativo, string chaveCache)
        {
            // GetOrAdd creates the session's set on first use. The assignment adds or overwrites
            // the key, so registering the same key twice does no harm.
            var chavesDaSessao = _chavesCachePorSessaoAplicativo.GetOrAdd(
                oidSessaoAplicativo,
                _ => new ConcurrentDictionary<string, byte>()
            );

            chavesDaSessao[chaveCache] = 0;
        }

        private static void _AoRemoverDoCache(
            object key,
            object? value,
            EvictionReason reason,
            object? state)
        {
            // Entries stored without a reference as state are ignored.
            if (state is not SessaoAplicativoCacheReferencia referencia)
            {
                return;
            }

            // The session may already have been removed by InvalidarCacheSessaoAplicativo.
            if (!_chavesCachePorSessaoAplicativo.TryGetValue(referencia.OidSessaoAplicativo, out var chavesDaSessao))
            {
                return;
            }

            chavesDaSessao.TryRemove(referencia.ChaveCache, out _);

            // Dropping the empty set stops the index from growing with sessions that no longer
            // have cached tokens.
            if (chavesDaSessao.IsEmpty)
            {
                _chavesCachePorSessaoAplicativo.TryRemove(referencia.OidSessaoAplicativo, out _);
            }
        }

        /// <summary>
        /// Removes the session from the index first, then evicts each of its keys, so the eviction
        /// callbacks have no index entry left to update. Returns false when nothing is indexed for
        /// the session.
        /// </summary>
        public static bool InvalidarCacheSessaoAplicativo(int oidSessaoAplicativo)
        {
            if (!_chavesCachePorSessaoAplicativo.TryRemove(oidSessaoAplicativo, out var chavesDaSessao))
            {
                return false;
            }

            foreach (var chaveCache in chavesDaSessao.Keys)
            {
                _cache.Remove(chaveCache);
            }

            return true;
        }

        private void _SalvarNoCache(string chaveCache, int oidSessaoAplicativo)
        {
            var cacheTtlEmSegundos = _ObterCacheTtlEmSegundos();

            // A TTL of 0 turns caching off: nothing is indexed or stored, and every call queries
            // the database.
            if (cacheTtlEmSegundos <= 0)
            {
                return;
            }

            // The key is indexed before the entry is stored, so an invalidation that runs after
            // Set can find it.
            _RegistrarChaveDaSessaoAplicativo(oidSessaoAplicativo, chaveCache);

            var cacheOptions = new MemoryCacheEntryOptions
            {
                AbsoluteExpirationRelativeToNow = TimeSpan.FromSeconds(cacheTtlEmSegundos)
            }.RegisterPostEvictionCallback(
                _AoRemoverDoCache,
                new SessaoAplicativoCacheReferencia
                {
                    OidSessaoAplicativo = oidSessaoAplicativo,
                    ChaveCache = chaveCache
                }
            );

            _cache.Set(chaveCache, oidSessaoAplicativo, cacheOptions);
        }

        /// <summary>
        /// Double-checked lazy initialization, so the environment variable is read once per
        /// process. A missing, non-numeric or negative value falls back to 120 seconds; for
        /// example, "30" gives 30 and "-5" gives 120.
        /// </summary>
        private int _ObterCacheTtlEmSegundos()
        {
            if (_cacheTtlEmSegundos.HasValue)
            {
                return _cacheTtlEmSegundos.Value;
            }

            lock (_cacheTtlLock)
            {
                if (_cacheTtlEmSegundos.HasValue)
                {
                    return _cacheTtlEmSegundos.Value;
                }

                const int ttlPadrao = 120;
                var ttlEnv = Env._("VALIDAR_TOKEN_USUARIO_CACHE_TTL_SEGUNDOS");

                _cacheTtlEmSegundos = int.TryParse(ttlEnv, out var ttlConfigurado) && ttlConfigurado >= 0
                    ? ttlConfigurado
                    : ttlPadrao;

                return _cacheTtlEmSegundos.Value;
            }
        }

        /// <summary>
        /// State handed to the eviction callback, telling it which session's set to remove the key
        /// from.
        /// </summary>
        private sealed class SessaoAplicativoCacheReferencia
        {
            public int OidSessaoAplicativo { get; set; }

            public string ChaveCache { get; set; } = string.Empty;
        }
        public ResultadoOperacao<bool> Executar(string token, EnterpriseDBContext dbContext, IObterDadosUsuario obterDadosUsuario)
        {
            // Both helpers accept null, so they can run before the blank check.
            var chaveCache = _ObterChaveCache(token);
            var tokenParaLog = _ObterTokenParaLog(token);

            try
            {
                if (string.IsNullOrWhiteSpace(token)) {
                    return mensagemderro("Token de usuário não informado.");
                }

                // A cache hit whose stored session OID passes the > 7 test returns success without
                // touching the database. Any other cached value falls through to a fresh query.
                if (_cache.TryGetValue(chaveCache, out int usuarioCacheVal) && usuarioCacheVal > 7)
                {
                    return new ResultadoOperacao<bool>
                    {
                        Resultado = true,
                        Status = StatusOperacao.SUCESSO,
                        Erro = null,
                    };
                }

                var cacheTtlEmSegundos = _ObterCacheTtlEmSegundos();

                var oidSessaoAplicativo = _obterSessaoAplicativoParaTokenValido(
                    dbContext,
                    token!,
                    cacheTtlEmSegundos
                    );

                // Null means that no unexpired row has this hash.
                if (!oidSessaoAplicativo.HasValue) {
                    return mensagemderro("Token de usuário inválido.");
                }

                // Only valid tokens are cached; an invalid token is looked up again on every call.
                _SalvarNoCache(chaveCache, oidSessaoAplicativo.Value);
            }
            catch (Exception ex)
            {
                return ObterResultadoOperacaoParaExcecao<bool>.Obter(ex);
            }

            return new ResultadoOperacao<bool>
            {
                Resultado = true,
                Status = StatusOperacao.SUCESSO
            };
        }

    }
}
