/*
 * Checks a session-closing configuration and returns every problem found as a message. It does not
 * stop at the first error, so an empty list means the configuration is valid. Both the idle block
 * and the scheduled-closing block get their tipos and preserved sessions checked the same way.
 */
using System.Text.RegularExpressions;

namespace Enterprise.UseCases.MuWhatsapp;

public class ValidarConfiguracaoEncerramentoWhatsapp
{
    public List<string> Executar(
        ConfiguracaoEncerramentoWhatsapp dados,
        ISet<string> sessoesExistentes)
    {
        List<string> erros = new List<string>();

        if (dados == null)
        {
            // Null input is validated as the default configuration. Null blocks are replaced with
            // empty ones, and this side effect also shows on the caller's object.
            dados = ConfiguracaoEncerramentoWhatsapp.Padrao();
        }

        dados.ociosidade ??= new BlocoOciosidadeWhatsapp();
        dados.encerramentoGeral ??= new BlocoEncerramentoGeralWhatsapp();

        ValidarTipos(dados.ociosidade.tipos, "ociosidade.tipos", erros);
        ValidarTipos(dados.encerramentoGeral.tipos, "encerramentoGeral.tipos", erros);
        ValidarSessoesPreservadas(dados.ociosidade.sessoesPreservadas, sessoesExistentes, "ociosidade.sessoesPreservadas", erros);
        ValidarSessoesPreservadas(dados.encerramentoGeral.sessoesPreservadas, sessoesExistentes, "encerramentoGeral.sessoesPreservadas", erros);

        // The 60-minute minimum applies only while the idle rule is active.
        if (dados.ociosidade.ativo && dados.ociosidade.minutosSemEnvio < 60)
        {
            erros.Add("ociosidade.minutosSemEnvio deve ser maior ou igual a 60.");
        }

        if (dados.encerramentoGeral.ativo)
        {
            // Accepts 00:00 to 23:59 with two-digit hours, so 9:30 and 24:00 are both rejected.
            if (!Regex.IsMatch(dados.encerramentoGeral.horario ?? "", "^([01]\\d|2[0-3]):[0-5]\\d$"))
            {
                erros.Add("encerramentoGeral.horario deve estar no formato HH:mm.");
            }
        }

        // Days are checked even when scheduled closing is inactive. Valid values run from 1 to 7,
        // so 0 or 8 add an error.
        if ((dados.encerramentoGeral.diasSemana ?? new List<int>()).Any(dia => dia < 1 || dia > 7))
        {
            erros.Add("encerramentoGeral.diasSemana aceita apenas valores de 1 a 7.");
        }

        return erros;
    }

    private static void ValidarTipos(IEnumerable<string> tipos, string campo, List<string> erros)
    {
        foreach (string tipo in tipos ?? new List<string>())
        {
            if (!ConstantesMuWhatsapp.Tipos.validarTipo(tipo?.ToUpper()))
            {
                erros.Add($"{campo} contem tipo invalido [{tipo}].");
            }
        }
    }

    private static void ValidarSessoesPreservadas(
        IEnumerable<string> sessoes,
        ISet<string> sessoesExistentes,
        string campo,
        List<string> erros)
    {
        foreach (string sessao in sessoes ?? new List<string>())
        {
            // Blank names and names missing from the set of existing sessions are both reported.
            // Matching uses the set's own comparer.
            if (string.IsNullOrWhiteSpace(sessao) || !sessoesExistentes.Contains(sessao))
            {
                erros.Add($"{campo} contem sessao inexistente [{sessao}].");
            }
        }
    }
}
