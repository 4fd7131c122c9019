/*
 * Inserts a ChaveUnica row described as prefix plus value, each attempt on its own fresh context.
 * A DbUpdateException triggers a retry with a value produced by fnIncremento. After 12 failed
 * attempts, default(T) is returned instead of a stored value.
 */
using System;
using Enterprise.DB.TransactionContext;
using Enterprise.Logging;
using Enterprise.Models;
using Microsoft.EntityFrameworkCore;

namespace Enterprise.DB.Utils;

public class GerarChaveUnica
{
    // Prefixo das chaves únicas dos números de pedido de compra (CadastrarPedidoDeCompra)
    public const string PREFIXO_CHAVE_PEDIDO_COMPRA = "##PF##";

    public T Executar<T>(T valorBase, string prefixo, EnterpriseDBContext ctx , Func<T, int , T> fnIncremento)
    {
        Log log = new ("GERAR_CHAVE_UNICA");

        Func<T, int, int, T> TentarGravarChaveUnica = null;
        
        // Declared as null first so the lambda can refer to itself for the recursive retry.
        TentarGravarChaveUnica = (T valor, int totalTentativas, int numeroTentativas) =>
        {
            using (EnterpriseDBContext db = ctx.ObterNovo())
            {
                // Checked before inserting, so attempts numbered 0 through 11 write and the
                // twelfth call returns default.
                if (numeroTentativas == totalTentativas)
                {
                    return default;
                }
                else
                {   
                    ChaveUnica chave = new ChaveUnica
                    {
                        Oid = db.ChavesUnicas.Select(x => x.Oid).OrderByDescending(x => x).FirstOrDefault() + 1,
                        Descricao = $"{prefixo}{valor}"
                    };
                    
                    try
                    {
                        db.Add(chave);
                        db.SaveChanges();
                        
                        log.Info($"Chave unica gerada com sucesso. Prefixo: {prefixo}, valor: {valor}");

                        return valor;
                    }
                    catch (DbUpdateException ex)
                    {
                        log.Warn($"Falha na tentativa de gerar a chave unica para o prefixo {prefixo}, valor {valor}. Tentativa atual: {numeroTentativas}. Total de tentativas: {totalTentativas}");
                        log.Warn(ObterStackTraceCompleta.Obter(ex));

                        // fnIncremento receives the failed value and the next attempt number. With
                        // base 100 and (v, n) => v + 1, the tries are 100, 101, 102 and so on.
                        return TentarGravarChaveUnica(fnIncremento(valor, numeroTentativas + 1), totalTentativas, numeroTentativas + 1);
                    }
                    catch (Exception ex)
                    {
                        log.Error("Erro ao gerar chave unica");
                        log.Error(Logging.ObterStackTraceCompleta.Obter(ex));
                        // Errors other than DbUpdateException are logged and rethrown without
                        // retrying.
                        throw;
                    }
                }
            }
        };

        return TentarGravarChaveUnica(valorBase, 12, 0);
    }
}
