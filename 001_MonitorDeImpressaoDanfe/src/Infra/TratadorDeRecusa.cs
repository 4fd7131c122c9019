using System;

namespace DradeLia.Wpf.Infra
{
    /// <summary>Mostra o texto de uma recusa ao operador.</summary>
    public interface IExibidorDeRecusa
    {
        /// <param name="tempoLimite">Com valor, a mensagem se fecha sozinha depois desse tempo.</param>
        void Exibir(string texto, TimeSpan? tempoLimite);
    }

    /// <summary>
    /// O que fazer com uma recusa do início: registrar no log, mostrar a mensagem quando há
    /// quem a leia e devolver o código de saída da recusa.
    /// </summary>
    public static class TratadorDeRecusa
    {
        public static int Tratar(Recusa recusa, Argumentos argumentos, IExibidorDeRecusa exibidor, ILogDoMonitor? log = null)
        {
            log ??= LogNulo.Instancia;
            log.Aviso($"Início recusado ({recusa.Motivo}, código {recusa.CodigoDeSaida}): {recusa.Texto}");

            // Sem janela não há a quem mostrar a mensagem: fica só o log e o código de saída.
            if (argumentos.SemJanela)
            {
                return recusa.CodigoDeSaida;
            }

            // No início automático ninguém está diante da tela para fechar a mensagem.
            TimeSpan? tempoLimite = recusa.ComTempoLimite || argumentos.Automatico
                ? Mensagens.TempoLimiteDaRecusa
                : null;

            try
            {
                exibidor.Exibir(recusa.Texto, tempoLimite);
            }
            catch (Exception ex)
            {
                log.Erro("Falha ao mostrar a mensagem da recusa.", ex);
            }

            return recusa.CodigoDeSaida;
        }
    }
}
