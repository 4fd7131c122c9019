/*
 * Holds the monitor's user-facing texts as constants, one formatter for the branch-in-use message,
 * and the wait applied before answering a refusal. Only the branch message takes a value, and the
 * refusal wait is a fixed eight seconds.
 */
using System;

namespace DradeLia.Wpf.Infra
{
    /// <summary>
    /// Os textos que o monitor mostra e o tempo de espera da recusa.
    /// </summary>
    public static class Mensagens
    {
        public const string NomeDoMonitor = "Monitor - Impressão do DANFE";

        public const string InstanciaJaAberta = "Já existe uma aplicação em execução para o [Monitor - Impressão do DANFE] nesta máquina!";
        public const string LimitePorMaquina = "Número máximo de aplicativos do [Monitor - Impressão do DANFE] em execução nesta máquina!";

        public const string FaixaNaoConfigurada =
            "Faixa de NumOrd para Monitores não configurada no arquivo MUConfigNFe.ini, acesso negado!";

        public const string FilialNaoConfigurada =
            "Filial não configurada no muConfigNFe.ini, diretiva FILIALNFE!";

        /// <summary>
        /// The message spells out the accepted form of the range, which is digits from 0 to 9
        /// separated by commas.
        /// </summary>
        public const string FaixaInvalida =
            "Faixa de NumOrd inválida no arquivo MUConfigNFe.ini: use apenas dígitos de 0 a 9 " +
            "separados por vírgula, acesso negado!";

        /// <summary>
        /// Inserts the branch exactly as given, so "01" produces "Monitor de impressão já está em
        /// uso para filial 01."
        /// </summary>
        public static string ChaveDaFilialEmUso(string filial) =>
            $"Monitor de impressão já está em uso para filial {filial}.";

        /// <summary>
        /// The three lines are joined with "\n" rather than the platform newline.
        /// </summary>
        public const string BaseNaoPreparada =
            "Base de Dados não preparada para utilização do Monitor de Impressão do DANFE.\n" +
            "Solicitar Scripts de atualização.\n" +
            "O Aplicativo será encerrado automaticamente.";

        public const string LimiteDeSessoesPorEmpresa =
            "Número máximo de aplicativos do {Monitor - Impressão do DANFE] em execução para a empresa!";

        /// <summary>
        /// Status texts for a print in progress, a finished print and a failed print.
        /// </summary>
        public const string SituacaoImprimindo = "Imprimindo...";
        public const string SituacaoConcluido = "Concluído";
        public const string SituacaoFalha = "Falha na impressão do Danfe";

        /// <summary>
        /// O tempo que o monitor espera antes de responder a uma recusa.
        /// </summary>
        public static readonly TimeSpan TempoLimiteDaRecusa = TimeSpan.FromSeconds(8);
    }
}
