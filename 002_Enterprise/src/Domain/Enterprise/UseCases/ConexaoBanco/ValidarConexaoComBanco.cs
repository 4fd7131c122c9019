/*
 * Checks whether the database context can connect, trying up to five times with a fixed pause
 * between attempts and logging each failure. A false result from CanConnect and a thrown exception
 * are handled alike, except that the exception's full stack trace is also logged.
 */
using System;
using System.Threading;
using Enterprise.Logging;

namespace Enterprise.UseCases.ConexaoBanco;

public class ValidarConexaoComBanco
{
    public bool _(DB.EnterpriseDBContext dbContext, int tempoEspera = 3000)
    {
        var log   = new Log(nameof(ValidarConexaoComBanco));
        var total = 5;
        var atual = 1;
        while (true)
        {
            try
            {
                if (dbContext.Database.CanConnect())
                    return true;

                log.Error("Validacao de conexao com o banco falhou");
                log.Info($"Tentativa {atual} de {total}");
                // With five attempts the loop sleeps only after attempts one to four, so with the
                // default 3000 ms a database that never connects blocks the calling thread about
                // 12 seconds before false is returned.
                if (atual < total)
                {
                    atual++;
                    Thread.Sleep(tempoEspera);
                }
                else
                    return false;
            }
            catch (Exception e)
            {
                log.Error("Validacao de conexao com o banco falhou");
                log.Info($"Tentativa {atual} de {total}");
                log.Error(ObterStackTraceCompleta.Obter(e));
                if (atual < total)
                {
                    atual++;
                    Thread.Sleep(tempoEspera);
                }
                else
                    return false;
            }
        }
    }
}
