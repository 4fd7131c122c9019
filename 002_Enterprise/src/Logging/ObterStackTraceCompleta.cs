/*
 * Builds one text block describing an exception and its chain of inner exceptions, outermost
 * first, each with type, message and stack trace. Numbering starts at the chain length and counts
 * down. SqlExecutionException wrappers are skipped without taking a number, and recursion stops at
 * null or at an exception that is its own inner exception.
 */
using System;

namespace Enterprise.Logging
{
    public class ObterStackTraceCompleta
    {
        public static string Obter(Exception exception)
        {
            return ObterLogParaExcecao(exception, CalcularTamanhoStackTrace(exception, 1));
        }

        private static string ObterLogParaExcecao(Exception? exception, int indiceExcecao)
        {
            if(exception == null || exception.InnerException == exception)
            {
                return "";
            }
            if (exception is Enterprise.DB.SqlExecutionException)
            {
                return ObterLogParaExcecao(exception.InnerException, indiceExcecao);
            }
            var message = $"Excecao {indiceExcecao} => Tipo: {exception.GetType().FullName}, Mensagem: {exception.Message}, StackTrace: {exception.StackTrace}\n" + ObterLogParaExcecao(exception.InnerException, indiceExcecao - 1);
            return message;
        }

        /// <summary>
        /// Counts the chain. With three plain nested exceptions, the calls go (e1,1) → (e2,2) →
        /// (e3,3) → (null,4), which returns 3, so the entries are numbered 3, 2, 1.
        /// </summary>
        private static int CalcularTamanhoStackTrace(Exception? exception, int indiceExcecao)
        {
            if(exception == null || exception.InnerException == exception)
            {
                return indiceExcecao - 1;
            }
            return CalcularTamanhoStackTrace(exception.InnerException, indiceExcecao+1);
        } 
    }
}
