using System.IO;
using DradeLia.Wpf.Infra;

namespace DradeLia.Wpf.Ciclo
{
    /// <summary>
    /// O monitor sem janela (<c>--sem-janela</c>): roda o ciclo até aparecer o arquivo de parada
    /// na pasta gravável, ou faz uma única passada com <c>--ciclo-unico</c>. O código devolvido é
    /// o código de saída do processo.
    /// </summary>
    public sealed class ExecutorSemJanela
    {
        /// <summary>De quanto em quanto tempo o arquivo de parada é procurado.</summary>
        public static readonly TimeSpan IntervaloDaVerificacao = TimeSpan.FromMilliseconds(500);

        private readonly CicloDoMonitor _ciclo;
        private readonly bool _cicloUnico;
        private readonly string _arquivoDeParada;
        private readonly ILogDoMonitor _log;

        public ExecutorSemJanela(CicloDoMonitor ciclo, bool cicloUnico, string arquivoDeParada, ILogDoMonitor? log = null)
        {
            _ciclo = ciclo;
            _cicloUnico = cicloUnico;
            _arquivoDeParada = arquivoDeParada;
            _log = log ?? LogNulo.Instancia;
        }

        /// <summary>parar-{NN}.sinal: um arquivo por monitor da máquina.</summary>
        public static string NomeDoArquivoDeParada(string indiceNN) => "parar-" + indiceNN + ".sinal";

        /// <summary>
        /// Ciclo único: 0 quando a passada terminou sem falhas, 1 caso contrário. Contínuo: 0 ao
        /// encontrar o arquivo de parada.
        /// </summary>
        public async Task<int> ExecutarAsync()
        {
            // Um arquivo de parada esquecido de uma execução anterior não pode parar esta.
            ApagarArquivoDeParada();

            if (_cicloUnico)
            {
                var resultado = await _ciclo.ExecutarCicloAsync(CancellationToken.None).ConfigureAwait(false);
                _log.Info($"Ciclo único sem janela: {resultado.Motivo}, {resultado.Impressas} impressa(s), {resultado.Falhas} falha(s), {resultado.NaoReservadas} não reservada(s).");
                return resultado.Motivo == MotivoDoFimDoCiclo.Completo && resultado.Falhas == 0 ? 0 : 1;
            }

            _log.Info($"Monitor sem janela em execução; para parar, crie o arquivo {_arquivoDeParada}.");
            using var cancelamento = new CancellationTokenSource();
            var laco = _ciclo.ExecutarAteCancelarAsync(cancelamento.Token);

            while (!laco.IsCompleted)
            {
                if (File.Exists(_arquivoDeParada))
                {
                    _log.Info("Arquivo de parada encontrado; encerrando o monitor sem janela.");
                    ApagarArquivoDeParada();
                    cancelamento.Cancel();
                    break;
                }

                await Task.WhenAny(laco, Task.Delay(IntervaloDaVerificacao)).ConfigureAwait(false);
            }

            await laco.ConfigureAwait(false);
            return 0;
        }

        private void ApagarArquivoDeParada()
        {
            try
            {
                if (File.Exists(_arquivoDeParada))
                {
                    File.Delete(_arquivoDeParada);
                }
            }
            catch (Exception ex)
            {
                _log.Aviso($"Não foi possível apagar o arquivo de parada '{_arquivoDeParada}': {ex.Message}");
            }
        }
    }
}
