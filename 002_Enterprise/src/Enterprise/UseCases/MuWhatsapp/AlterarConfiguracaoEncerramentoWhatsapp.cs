/*
 * Saves the WhatsApp closing configuration. The submitted data is first completed with defaults.
 * It is then checked against the names of the sessions currently configured, stamped with time and
 * user, and handed to ConfiguracaoEncerramentoWhatsappStore.Salvar. Every message the validator
 * returns is joined with spaces into a single validation failure. Any exception becomes a failure
 * result through ObterResultadoOperacaoParaExcecao.
 */
using Enterprise.DB;
using Enterprise.Models;
using Enterprise.UseCases.Erros;
using Enterprise.Web;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Enterprise.UseCases.MuWhatsapp
{
    public class AlterarConfiguracaoEncerramentoWhatsapp
    {
        public ResultadoOperacao<ConfiguracaoEncerramentoWhatsapp> Executar(ConfiguracaoEncerramentoWhatsapp dados, UsuarioLogado usuario, EnterpriseDBContext dbContext)
        {
            try
            {
                // Normalization runs before validation, so the validator never receives a null
                // block, a null list or an untrimmed entry.
                dados = Normalizar(dados);

                // Only the session names are kept, and they go into a set that the validator
                // receives along with the normalized data.
                var sessoesAtivas = new ObterDiagnosticoWhatsapp()
                    .ObterSessoesConfiguradas(dbContext)
                    .Select(sessao => sessao.sessao)
                    .ToHashSet();

                var erros = new ValidarConfiguracaoEncerramentoWhatsapp().Executar(dados, sessoesAtivas);

                if (erros.Any())
                {
                    return ResultadoOperacao<ConfiguracaoEncerramentoWhatsapp>
                        .ErroValidacao(string.Join(" ", erros));
                }

                // The timestamp is in UTC, and atualizadoPor stays null when no logged-in user is
                // supplied.
                dados.atualizadoEm = DateTime.UtcNow;
                dados.atualizadoPor = usuario?.OidUsuario;

                return ResultadoOperacao<ConfiguracaoEncerramentoWhatsapp>
                    .Sucesso(ConfiguracaoEncerramentoWhatsappStore.Salvar(dados));
            }
            catch (Exception e)
            {
                return ObterResultadoOperacaoParaExcecao<ConfiguracaoEncerramentoWhatsapp>.Obter(e);
            }
        }

        private static ConfiguracaoEncerramentoWhatsapp Normalizar(ConfiguracaoEncerramentoWhatsapp dados)
        {
            var padrao = ConfiguracaoEncerramentoWhatsapp.Padrao();

            // A null input is replaced by the default instance, which is then filled in place.
            // Padrao builds a fresh object on every call, so no defaults are shared between
            // requests.
            dados ??= padrao;
            dados.ociosidade ??= padrao.ociosidade;
            dados.encerramentoGeral ??= padrao.encerramentoGeral;
            dados.encerramentoGeral.reaberturaEscalonada ??= padrao.encerramentoGeral.reaberturaEscalonada;

            dados.ociosidade.preservarSessao ??= padrao.ociosidade.preservarSessao;
            dados.encerramentoGeral.preservarSessao ??= padrao.encerramentoGeral.preservarSessao;

            dados.ociosidade.tipos = NormalizarTipos(dados.ociosidade.tipos);
            dados.encerramentoGeral.tipos = NormalizarTipos(dados.encerramentoGeral.tipos);
            dados.ociosidade.sessoesPreservadas = NormalizarSessoes(dados.ociosidade.sessoesPreservadas);
            dados.encerramentoGeral.sessoesPreservadas = NormalizarSessoes(dados.encerramentoGeral.sessoesPreservadas);
            // A null day list becomes empty here, not the default days 1 to 5.
            dados.encerramentoGeral.diasSemana ??= new List<int>();

            // Zero counts as "not set": for example, 0 becomes the default of 120, while negative
            // values pass through to validation unchanged.
            if (dados.ociosidade.minutosSemEnvio == 0)
            {
                dados.ociosidade.minutosSemEnvio = padrao.ociosidade.minutosSemEnvio;
            }

            if (string.IsNullOrWhiteSpace(dados.encerramentoGeral.horario))
            {
                dados.encerramentoGeral.horario = padrao.encerramentoGeral.horario;
            }

            // Zero also counts as unset for the reopening interval, which then takes the default
            // of 30.
            if (dados.encerramentoGeral.reaberturaEscalonada.intervaloSegundos == 0)
            {
                dados.encerramentoGeral.reaberturaEscalonada.intervaloSegundos =
                    padrao.encerramentoGeral.reaberturaEscalonada.intervaloSegundos;
            }

            return dados;
        }

        /// <summary>
        /// Blank entries are dropped, the rest are trimmed and upper-cased with the current
        /// culture, and duplicates are removed. For example, [" vendedor", "VENDEDOR", "", null]
        /// becomes ["VENDEDOR"].
        /// </summary>
        private static List<string> NormalizarTipos(IEnumerable<string> tipos)
        {
            return (tipos ?? new List<string>())
                .Where(tipo => !string.IsNullOrWhiteSpace(tipo))
                .Select(tipo => tipo.Trim().ToUpper())
                .Distinct()
                .ToList();
        }

        /// <summary>
        /// Session names are trimmed but keep their case, so "Filial_01" and "filial_01" both
        /// survive the duplicate removal.
        /// </summary>
        private static List<string> NormalizarSessoes(IEnumerable<string> sessoes)
        {
            return (sessoes ?? new List<string>())
                .Where(sessao => !string.IsNullOrWhiteSpace(sessao))
                .Select(sessao => sessao.Trim())
                .Distinct()
                .ToList();
        }
    }
}
