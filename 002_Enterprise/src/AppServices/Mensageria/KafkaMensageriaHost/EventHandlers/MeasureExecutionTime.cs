/*
 * Times a single call with a Stopwatch and returns its result together with the elapsed time.
 */
using System.Diagnostics;

namespace Enterprise.Performance
{
    /// <summary>
    /// Executa uma função medindo o tempo gasto.
    /// </summary>
    public static class MeasureExecutionTime
    {
        public static ExecutionTimeResult<T> Execute<T>(Func<T> funcao)
        {
            var cronometro = Stopwatch.StartNew();
            // If funcao throws, the exception propagates and no timing is returned.
            var resultado = funcao();
            cronometro.Stop();

            // Seconds are truncated by the int cast, so 1.9 s reports 1 while milliseconds reports
            // 1900.
            return new ExecutionTimeResult<T>
            {
                Result = resultado,
                ExecutionTimeInMilliseconds = cronometro.ElapsedMilliseconds,
                ExecutionTimeInSeconds = (int)cronometro.Elapsed.TotalSeconds
            };
        }
    }

    public class ExecutionTimeResult<T>
    {
        public T Result { get; set; }

        public long ExecutionTimeInMilliseconds { get; set; }

        public int ExecutionTimeInSeconds { get; set; }
    }
}
