/*
 * Builds a WhatsApp diagnostic snapshot. It merges the configured sessions found in token storage
 * (matched to sellers or branches in the database and their WhatsApp numbers) with the live state
 * reported by the MuWhatsapp service, the latest session events and message telemetry. Executar
 * loads configured sessions and the per-branch parameter first, then calls the service, then
 * fetches each connected session's phone number over HTTP concurrently. MontarMuWhatsapp then
 * joins configured and live sessions into one sorted list. A reading where the service responded
 * is saved in UltimaLeituraDiagnosticoWhatsappStore, and a reading where it did not carries the
 * last saved one instead.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http.Headers;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using Enterprise.DB;
using Enterprise.Models;
using Enterprise.Utils;
using Enterprise.UseCases.MuWhatsapp.EndPoints.Contratos;
using Enterprise.UseCases.Parametro;
using Enterprise.Validacoes;
using Enterprise.Web;
using static Enterprise.UseCases.MuWhatsapp.ConstantesMuWhatsapp;

namespace Enterprise.UseCases.MuWhatsapp;

public class ObterDiagnosticoWhatsapp
{
    /// <summary>
    /// Returns a success result with the full diagnostic, or a failure result built from any
    /// exception thrown along the way (database, service call or stores).
    /// </summary>
    public ResultadoOperacao<DiagnosticoWhatsappOutput> Executar(UsuarioLogado usuario, EnterpriseDBContext dbContext)
    {
        try
        {
            // Captured before any database or remote call, so the timestamp marks when collection
            // started rather than when it finished.
            var coletadoEm = DateTime.UtcNow;
            var configuradas = ObterSessoesConfiguradas(dbContext);
            var erpo = new DiagnosticoErpOutput
            {
                whatsappPorFilialAtivo = ObterWhatsappPorFilialAtivo(usuario, dbContext),
                configuradas = ContarPorTipo(configuradas)
            };

            var respostaMuWhatsapp = new ObterDiagnosticoMuWhatsappEndpoint().Executar(5);
            // When the service call failed, Resultado can be null and the list falls back to
            // empty, so no phone-number requests are made and only configured sessions go on to
            // the event lookup.
            var sessoesMuWhatsapp = respostaMuWhatsapp.Resultado?.sessions ?? new List<SessaoDiagnosticoMuWhatsappRaw>();
            var numerosWhatsappSessao = ObterNumerosWhatsappDasSessoesConectadas(sessoesMuWhatsapp);
            // Event history is looked up for sessions that are live, configured, or both; blank
            // live names are dropped so they never become lookup keys.
            var sessoesParaEventos = sessoesMuWhatsapp
                .Select(sessao => sessao.session)
                .Where(sessao => !string.IsNullOrWhiteSpace(sessao))
                .Union(configuradas.Select(sessao => sessao.sessao))
                .Distinct()
                .ToList();
            var eventos = new HistoricoEventoSessaoWhatsapp().ObterUltimos(sessoesParaEventos);
            var muWhatsapp = MontarMuWhatsapp(respostaMuWhatsapp, configuradas, eventos, numerosWhatsappSessao);
            // The previously saved reading is attached only when the service did not respond, so a
            // caller still sees the last known live state next to the current error.
            var ultimaLeitura = muWhatsapp.respondeu ? null : UltimaLeituraDiagnosticoWhatsappStore.Obter();
            var telemetria = Telemetria.TelemetriaWhatsappMensagens.ObterDiagnostico(muWhatsapp.sessoes);
            var diagnostico = new DiagnosticoWhatsappOutput
            {
                coletadoEm = coletadoEm,
                erpo = erpo,
                muWhatsapp = muWhatsapp,
                telemetria = telemetria,
                ultimaLeitura = ultimaLeitura
            };

            // Saving happens after the output is fully built and only on a response, so a failed
            // call never overwrites the last good reading.
            if (muWhatsapp.respondeu)
            {
                UltimaLeituraDiagnosticoWhatsappStore.Atualizar(diagnostico);
            }

            return ResultadoOperacao<DiagnosticoWhatsappOutput>.Sucesso(diagnostico);
        }
        catch (Exception ex)
        {
            return ObterResultadoOperacaoParaExcecao<DiagnosticoWhatsappOutput>.Obter(ex);
        }
    }

    /// <summary>
    /// Keeps only stored session names whose derived type is not null, removes duplicates, then
    /// resolves seller and branch codes with one batched query per kind instead of one per session.
    /// </summary>
    public List<SessaoConfiguradaWhatsapp> ObterSessoesConfiguradas(EnterpriseDBContext dbContext)
    {
        var sessoes = TokenStorageWhatsapp.ListarSessoes()
            .Where(sessao => DerivarSessaoWhatsapp.ObterTipo(sessao) != null)
            .Distinct()
            .ToList();
        var codigosVendedores = sessoes
            .Where(sessao => DerivarSessaoWhatsapp.ObterTipo(sessao) == "VENDEDOR")
            .Select(DerivarSessaoWhatsapp.ObterCodigo)
            .Where(codigo => !string.IsNullOrWhiteSpace(codigo))
            .ToList();
        var codigosFiliais = sessoes
            .Where(sessao => DerivarSessaoWhatsapp.ObterTipo(sessao) == "FILIAL")
            .Select(DerivarSessaoWhatsapp.ObterCodigo)
            .Where(codigo => !string.IsNullOrWhiteSpace(codigo))
            .ToList();
        // The query is skipped when there are no codes. ToDictionary needs each Codigo to be
        // unique, and a repeated code would throw, which Executar turns into a failure result.
        var vendedores = codigosVendedores.Count == 0
            ? new Dictionary<string, EntidadeConfiguradaWhatsapp>()
            : dbContext.Vendedores
                .AsNoTracking()
                .Where(v => codigosVendedores.Contains(v.Codigo))
                .Select(v => new EntidadeConfiguradaWhatsapp
                {
                    Codigo = v.Codigo,
                    Nome = v.Nome,
                    ItemOid = v.PessoaOid
                })
                .ToDictionary(v => v.Codigo, v => v);
        var filiais = codigosFiliais.Count == 0
            ? new Dictionary<string, EntidadeConfiguradaWhatsapp>()
            : dbContext.Filiais
                .AsNoTracking()
                .Where(f => codigosFiliais.Contains(f.CodigoFilial))
                .Select(f => new EntidadeConfiguradaWhatsapp
                {
                    Codigo = f.CodigoFilial,
                    Nome = f.Nome,
                    ItemOid = f.Oid
                })
                .ToDictionary(f => f.Codigo, f => f);
        // Seller and branch item ids are combined into a single distinct list so all WhatsApp
        // numbers come from one query.
        var numerosPorItem = ObterNumerosWhatsappPorItem(
            dbContext,
            vendedores.Values.Select(vendedor => vendedor.ItemOid)
                .Union(filiais.Values.Select(filial => filial.ItemOid))
                .Distinct()
                .ToList());

        // Every configured session yields one entry even when no seller or branch matches its
        // code; then name and number stay null, except that SESSAOPADRAO gets a fixed display
        // name.
        return sessoes.Select(sessao =>
            {
                var tipoSessao = DerivarSessaoWhatsapp.ObterTipo(sessao);
                var codigo = DerivarSessaoWhatsapp.ObterCodigo(sessao);
                EntidadeConfiguradaWhatsapp entidade = null;
                if (tipoSessao == "VENDEDOR" && codigo != null)
                {
                    vendedores.TryGetValue(codigo, out entidade);
                }

                if (tipoSessao == "FILIAL" && codigo != null)
                {
                    filiais.TryGetValue(codigo, out entidade);
                }

                return new SessaoConfiguradaWhatsapp
                {
                    sessao = sessao,
                    tipoSessao = tipoSessao,
                    codigo = codigo,
                    nomeEntidade = entidade?.Nome ?? (tipoSessao == "SESSAOPADRAO" ? "Sessao padrao" : null),
                    numero = entidade != null && numerosPorItem.ContainsKey(entidade.ItemOid)
                        ? numerosPorItem[entidade.ItemOid]
                        : null
                };
            })
            .ToList();
    }

    /// <summary>
    /// Maps each item id to one formatted WhatsApp number. The rows are ordered by Oid and grouped
    /// in memory after ToList, so an item with several matching rows gets the one with the lowest
    /// Oid. An empty id list returns an empty map without touching the database.
    /// </summary>
    private static Dictionary<int, string> ObterNumerosWhatsappPorItem(EnterpriseDBContext dbContext, List<int> itensOid)
    {
        if (itensOid.Count == 0)
        {
            return new Dictionary<int, string>();
        }

        return dbContext.Comunicacoes
            .AsNoTracking()
            .Where(comunicacao => itensOid.Contains(comunicacao.ItemOid))
            .Where(comunicacao => comunicacao.CategoriaOid == 39619)
            .OrderBy(comunicacao => comunicacao.Oid)
            .Select(comunicacao => new
            {
                comunicacao.ItemOid,
                comunicacao.Valor
            })
            .ToList()
            .GroupBy(comunicacao => comunicacao.ItemOid)
            .ToDictionary(
                grupo => grupo.Key,
                grupo => Validadores.FormatarTelefoneWhatsappParaEnvio(grupo.First().Valor));
    }

    /// <summary>
    /// True only when the HABILITAR_WHATSAPP_POR_FILIAL parameter value is "S" in any letter case.
    /// A null user falls back to company id 1, and any exception while reading the parameter yields
    /// false instead of failing the diagnostic.
    /// </summary>
    private static bool ObterWhatsappPorFilialAtivo(UsuarioLogado usuario, EnterpriseDBContext dbContext)
    {
        try
        {
            var parametroWhatsapp = new ObterParametros().Executar(new ObterParametroInput
            {
                NomeInterno = "HABILITAR_WHATSAPP_POR_FILIAL",
                OidItem = usuario?.OidEmpresa ?? 1
            }, dbContext, true);
            var valor = parametroWhatsapp.Resultado?.Valor;
            return string.Equals(valor, "S", StringComparison.OrdinalIgnoreCase);
        }
        catch
        {
            return false;
        }
    }

    /// <summary>
    /// Produces a key for every type returned by Tipos.Listar, so types with no configured sessions
    /// still appear with count 0; sessions whose type is not in that list are not counted.
    /// </summary>
    private static Dictionary<string, int> ContarPorTipo(IEnumerable<SessaoConfiguradaWhatsapp> configuradas)
    {
        return ConstantesMuWhatsapp.Tipos.Listar()
            .ToDictionary(tipo => tipo, tipo => configuradas.Count(sessao => sessao.tipoSessao == tipo));
    }

    /// <summary>
    /// Convenience overload that passes an empty event map, so motivoEncerramento is always null.
    /// </summary>
    public static DiagnosticoMuWhatsappOutput MontarMuWhatsapp(
        ResultadoOperacao<DiagnosticoMuWhatsappRaw> respostaMuWhatsapp,
        List<SessaoConfiguradaWhatsapp> configuradas)
    {
        return MontarMuWhatsapp(
            respostaMuWhatsapp,
            configuradas,
            new Dictionary<string, EventoSessaoWhatsapp>());
    }

    /// <summary>
    /// Convenience overload that passes an empty phone map, so numeroWhatsappSessao is always null.
    /// </summary>
    public static DiagnosticoMuWhatsappOutput MontarMuWhatsapp(
        ResultadoOperacao<DiagnosticoMuWhatsappRaw> respostaMuWhatsapp,
        List<SessaoConfiguradaWhatsapp> configuradas,
        Dictionary<string, EventoSessaoWhatsapp> eventos)
    {
        return MontarMuWhatsapp(respostaMuWhatsapp, configuradas, eventos, new Dictionary<string, string>());
    }

    public static DiagnosticoMuWhatsappOutput MontarMuWhatsapp(
        ResultadoOperacao<DiagnosticoMuWhatsappRaw> respostaMuWhatsapp,
        List<SessaoConfiguradaWhatsapp> configuradas,
        Dictionary<string, EventoSessaoWhatsapp> eventos,
        Dictionary<string, string> numerosWhatsappSessao)
    {
        // Any non-success status short-circuits to respondeu false with null lists, using the
        // error message when present and "ERRO_HTTP" otherwise; no telemetry or token lookups
        // happen in that case.
        if (respostaMuWhatsapp.Status != ResultadoOperacaoStatus.Sucesso)
        {
            return new DiagnosticoMuWhatsappOutput
            {
                respondeu = false,
                erro = respostaMuWhatsapp.Erro?.Mensagem ?? "ERRO_HTTP",
                versao = null,
                container = null,
                sessoes = null,
                orfaos = null
            };
        }

        var resposta = respostaMuWhatsapp.Resultado ?? new DiagnosticoMuWhatsappRaw();
        var sessoesVivas = resposta.sessions ?? new List<SessaoDiagnosticoMuWhatsappRaw>();
        // Keys are session names; ObterSessoesConfiguradas already removes duplicates, which this
        // ToDictionary relies on.
        var sessoesConfiguradas = configuradas.ToDictionary(sessao => sessao.sessao, sessao => sessao);
        // Alphabetically ordered union of configured and live names, so a session that is only
        // configured or only live still gets a row.
        var sessoesParaTelemetria = configuradas.Select(sessao => sessao.sessao)
            .Union(sessoesVivas.Select(sessao => sessao.session).Where(sessao => !string.IsNullOrWhiteSpace(sessao)))
            .Distinct()
            .OrderBy(sessao => sessao)
            .ToList();
        var resumosPersistidos = Telemetria.TelemetriaWhatsappMensagens.ObterResumoPersistido(sessoesParaTelemetria);
        var agoraUtc = DateTime.UtcNow;
        var sessoes = sessoesParaTelemetria.Select(sessao =>
            {
                // When the service lists the same name twice, the first entry wins.
                var viva = sessoesVivas.FirstOrDefault(item => item.session == sessao);
                sessoesConfiguradas.TryGetValue(sessao, out var configurada);
                var tipoSessao = configurada?.tipoSessao ?? DerivarSessaoWhatsapp.ObterTipo(sessao);
                var codigo = configurada?.codigo ?? DerivarSessaoWhatsapp.ObterCodigo(sessao);
                var existeTokenSessao = TokenStorageWhatsapp.TokenExists(sessao);
                var sessaoViva = viva != null;
                resumosPersistidos.TryGetValue(sessao, out var resumoPersistido);
                // The live timestamp takes priority over the persisted telemetry summary.
                var lastSentAt = viva?.lastSentAt ?? resumoPersistido?.ultimoEnvioAt;
                var idleSeconds = sessaoViva ? viva.idleSeconds : null;
                // Idle time is derived only when the service gave none but a last-send time
                // exists. For example, a last send 90 seconds before agoraUtc gives 90, and a
                // timestamp in the future is clamped to 0.
                if (!idleSeconds.HasValue && lastSentAt.HasValue)
                {
                    idleSeconds = Math.Max(0L, (long)(agoraUtc - lastSentAt.Value.ToUniversalTime()).TotalSeconds);
                }

                return new SessaoDiagnosticoWhatsappOutput
                {
                    sessao = sessao,
                    tipoSessao = tipoSessao,
                    codigo = codigo,
                    nomeEntidade = configurada?.nomeEntidade,
                    numero = configurada?.numero,
                    numeroWhatsappSessao = numerosWhatsappSessao.TryGetValue(sessao, out var numeroWhatsappSessao)
                        ? numeroWhatsappSessao
                        : null,
                    status = new MapearStatusSessao().Executar(viva?.status, sessaoViva, existeTokenSessao),
                    lastSentAt = lastSentAt,
                    idleSeconds = idleSeconds,
                    pssBytes = sessaoViva ? viva.pssBytes : null,
                    enviosNoMes = resumoPersistido?.enviosNoMes,
                    motivoEncerramento = eventos.TryGetValue(sessao, out var evento) ? evento.motivo : null,
                    preservada = ConfiguracaoEncerramentoWhatsappStore.Obter().ociosidade.sessoesPreservadas.Contains(sessao) ||
                                 ConfiguracaoEncerramentoWhatsappStore.Obter().encerramentoGeral.sessoesPreservadas.Contains(sessao)
                };
            })
            .ToList();

        return new DiagnosticoMuWhatsappOutput
        {
            respondeu = true,
            erro = null,
            versao = resposta.versao ?? resposta.version,
            container = resposta.container,
            sessoes = sessoes,
            orfaos = resposta.orphans
        };
    }

    /// <summary>
    /// Only sessions reported as CONNECTED (case-insensitive) are queried. The calls run
    /// concurrently and this method blocks until all finish, and sessions without a usable number
    /// are left out of the map.
    /// </summary>
    private static Dictionary<string, string> ObterNumerosWhatsappDasSessoesConectadas(IEnumerable<SessaoDiagnosticoMuWhatsappRaw> sessoes)
    {
        var sessoesConectadas = sessoes
            .Where(sessao => string.Equals(sessao.status, "CONNECTED", StringComparison.OrdinalIgnoreCase))
            .Select(sessao => sessao.session)
            .Where(sessao => !string.IsNullOrWhiteSpace(sessao))
            .Distinct()
            .ToList();

        var numeros = Task.WhenAll(sessoesConectadas.Select(ObterNumeroWhatsappSessao))
            .GetAwaiter()
            .GetResult();

        return numeros
            .Where(resultado => !string.IsNullOrWhiteSpace(resultado.numero))
            .ToDictionary(resultado => resultado.sessao, resultado => resultado.numero);
    }

    /// <summary>
    /// Never throws. A missing token, non-success status, bad JSON or timeout all return a null
    /// number, so one bad session cannot fault the whole WhenAll.
    /// </summary>
    private static async Task<(string sessao, string numero)> ObterNumeroWhatsappSessao(string sessao)
    {
        try
        {
            var token = TokenStorageWhatsapp.LoadToken(sessao);
            if (string.IsNullOrWhiteSpace(token))
            {
                return (sessao, null);
            }

            // The 3-second timeout bounds how long a slow session can hold up the blocking wait in
            // ObterNumerosWhatsappDasSessoesConectadas.
            using var client = new System.Net.Http.HttpClient { Timeout = TimeSpan.FromSeconds(3) };
            client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);
            // The session name is escaped because it becomes a path segment.
            var uri = new Uri($"{GetUrlApiMuWhatsapp()}/api/{Uri.EscapeDataString(sessao)}/get-phone-number");
            using var response = await client.GetAsync(uri);
            if (!response.IsSuccessStatusCode)
            {
                return (sessao, null);
            }

            var conteudo = await response.Content.ReadAsStringAsync();
            var telefone = JsonSerializer.Deserialize<NumeroTelefoneOutput>(conteudo, new JsonSerializerOptions
            {
                PropertyNameCaseInsensitive = true
            })?.response;
            // Strips every non-digit, so "+12 (34) 5678" becomes "12345678"; a reply with no
            // digits ends as null.
            var numero = string.IsNullOrWhiteSpace(telefone)
                ? null
                : Regex.Replace(telefone, @"\D", "");

            return (sessao, string.IsNullOrWhiteSpace(numero) ? null : numero);
        }
        catch
        {
            return (sessao, null);
        }
    }

    /// <summary>
    /// Shared shape for a matched seller or branch: the code used as the session lookup key, a
    /// display name, and the item id used to find its WhatsApp number.
    /// </summary>
    private class EntidadeConfiguradaWhatsapp
    {
        public string Codigo { get; set; }
        public string Nome { get; set; }
        public int ItemOid { get; set; }
    }
}
