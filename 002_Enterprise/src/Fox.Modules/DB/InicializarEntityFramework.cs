/*
 * Checks that Entity Framework can reach the database by opening a context and running one Any
 * query on Itens. On success it reports the query's boolean as Resultado; on failure it returns
 * the exception converted by ResultadoOperacaoFox.
 */
using System;
using System.Linq;
using Enterprise.DB;
using Enterprise.Models;

namespace Enterprise.Fox.DB
{
    using Microsoft.EntityFrameworkCore;

    public class InicializarEntityFramework
    {
        public ResultadoOperacaoFox Executar()
        {
            ResultadoOperacaoFox resultado;
            try
            {
                using var dbContext = new ObterDBContext().Obter();

                var r = dbContext.Itens.Any(p => p.Oid == 7);

                resultado = new ResultadoOperacaoFox
                {
                    Status = StatusOperacao.SUCESSO,
                    Resultado = r
                };
            }
            catch (Exception excpt)
            {
                resultado = ResultadoOperacaoFox.ObterResultadoExcecao(excpt);
            }

            return resultado;
        }
    }
}
