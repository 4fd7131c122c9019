using System;
using System.Text;
using System.Collections.Generic;
using System.IO;

namespace Enterprise.Logging
{
    /// <summary>
    /// Classe com objetivo de registrar benchmarks com resultados para análise posterior.
    /// </summary>
    public static class BenchmarkLogger
    {
        /// <summary>
        /// While this is false, every call except Inicializa and ObterLog returns without doing
        /// anything.
        /// </summary>
        private static bool monitorAtivado = false;
        
        private static readonly Dictionary<string, long> checkpoints = new();
        
        private static readonly StringBuilder memoryLog = new();
        
        private static StreamWriter? fileWriter;

        /// <summary>
        /// Inicializa o monitoramento. Carrega o monitor, caso configure como true. Caso configurado como false, as alamadas de monitoramento não apresentam efeitos. Caso monitoramento esteja ativo, um arquivo com os registros é criado no caminho informado.
        /// </summary>
        /// <param name="logFile">caminho e nome do arquivo de monitoramento.</param>
        /// <param name="ativaMonitor">true para executar o monitor, false caso contrário.</param>
        public static void Inicializa(string logFile, bool ativaMonitor)
        {
            monitorAtivado = ativaMonitor;
            if (monitorAtivado)
            {
                // Opening with append keeps lines from earlier runs. AutoFlush writes each line
                // immediately, so the file holds all lines so far even if Finaliza is never
                // called.
                fileWriter = new StreamWriter(logFile, append: true) { AutoFlush = true };
                RegistrarEvento("Benchmarking iniciado. Log será salvo em: " + logFile);
            }
        }

        /// <summary>
        /// Inicia um checkpoint de execução.
        /// </summary>
        /// <param name="checkpoint">nome do checkpoint</param>
        public static void IniciaCheckpoint(string checkpoint)
        {
            if (!monitorAtivado) return;

            long inicio = DateTimeOffset.Now.ToUnixTimeMilliseconds();
            // Starting a name that is already open overwrites its start time.
            checkpoints[checkpoint] = inicio;
            RegistrarEvento($"Início do checkpoint '{checkpoint}' às {inicio} ms");
        }

        /// <summary>
        /// Finaliza um checkpoint monitorado.
        /// </summary>
        /// <param name="checkpoint">nome do checkpoint iniciado previamente.</param>
        public static void FinalizaCheckpoint(string checkpoint)
        {
            if (!monitorAtivado) return;
            
            if (!checkpoints.TryGetValue(checkpoint, out var inicio))
            {
                RegistrarEvento("Checkpoint '" + checkpoint + "' não foi iniciado.");
                return;
            }
            // The entry is removed, so finishing the same name twice logs "não foi iniciado" the
            // second time.
            checkpoints.Remove(checkpoint);
            var fim = DateTimeOffset.Now.ToUnixTimeMilliseconds();

            // Wall-clock milliseconds are used, for example a start at 1000 and an end at 1250
            // give 250 ms.
            long duracao = fim - inicio;
            RegistrarEvento($"Fim do checkpoint '{checkpoint}'. Duração: {duracao} ms");
        }

        /// <summary>
        /// Registra evento para monitoramento.
        /// </summary>
        /// <param name="descricao">mensagem a ser registrada.</param>
        public static void RegistrarEvento(string descricao)
        {
            if (!monitorAtivado) return;

            string linha = $"[{DateTime.Now:yyyy-MM-dd HH:mm:ss}] INFO: {descricao}";
            // Every line is also kept in memory and never cleared, so ObterLog returns everything
            // recorded since monitoring was enabled.
            memoryLog.AppendLine(linha);
            fileWriter?.WriteLine(linha);
        }

        /// <summary>
        /// Finaliza o monitoramento.
        /// </summary>
        public static void Finaliza()
        {
            // monitorAtivado stays true after this, so ObterLog still returns the collected lines.
            if(monitorAtivado == true)
            {
                RegistrarEvento("Benchmarking finalizado.");
                fileWriter?.Close();
            }
        }

        /// <summary>
        /// Obtém o log do monitoramento.
        /// </summary>
        /// <returns>string com o conteúdo do log do monitoramento.</returns>
        public static string ObterLog()
        {
            return monitorAtivado == true ? memoryLog.ToString() : "Monitoramento não está ativo.";
        }
    }
}
