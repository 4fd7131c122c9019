/*
 * Deletes the not-linked CD apportionment records of one branch whose whole period lies within the
 * given dates, in one transaction. Before each record is removed, its EstornoCredito is subtracted
 * from RegimeEspecialEstornoICMS on the entry invoice item complement with the same order number
 * and item. This undoes the amount that GravarApuracaoCDNaoVinculado adds for type "C". An
 * exception rolls everything back and is returned as a failure result.
 */
using Enterprise.DB;
using Enterprise.DB.TransactionContext;
using Enterprise.Models;
using Enterprise.UseCases;
using Enterprise.Utils;
using Microsoft.EntityFrameworkCore;
using Org.BouncyCastle.Bcpg;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Transactions;
using Enterprise.Utils;

namespace Enterprise.UseCases.Fiscal;

public class ExcluirApuracaoCDNaoVinculadoPeriodo
{
    public ResultadoOperacao<bool> Executar(string filial, DateTime dataInicio, DateTime dataFim, EnterpriseDBContext dbContext, ITransactionContext transactionContext)
    {
        try
        {
            transactionContext.BeginTransaction(dbContext);
            var resultado = new ResultadoOperacao<bool>
            {
                Status = StatusOperacao.SUCESSO,
                Resultado = _Excluir(filial, dataInicio, dataFim, dbContext),
                Erro = null
            };
            transactionContext.Commit();
            return resultado;
        }
        catch (Exception ex)
        {
            transactionContext.Rollback();
            return ObterResultadoOperacaoParaExcecao<bool>.Obter(ex);
        }
    }

    private bool _Excluir(string filial, DateTime dataInicio, DateTime dataFim, EnterpriseDBContext dbContext)
    {
        // Both bounds must hold, so a record that only overlaps the range is kept: for a range of
        // Jan 1 to Jan 31, a record from Dec 15 to Jan 15 is not deleted. ToList loads the matches
        // before the loop removes any of them.
        var apuracoes = dbContext.ApuracoesCdNaoVinculado.Where(p => p.Filial == filial && p.DataInicial >= dataInicio && p.DataFinal <= dataFim).ToList();
        foreach (var apuracao in apuracoes)
        {
            var itemNotaFiscalEntradaComplemento = dbContext.ItensNotaFiscalEntradaComplemento.FirstOrDefault(p => p.NumeroOrdem == apuracao.NumeroDeOrdemEntrada && p.Item == apuracao.ItemEntrada);
            if (itemNotaFiscalEntradaComplemento != null)
            {
                // Example: a complement holding 100 and a record with EstornoCredito 30 leaves 70.
                // When no complement matches, the record is still removed with no adjustment.
                itemNotaFiscalEntradaComplemento.RegimeEspecialEstornoICMS = itemNotaFiscalEntradaComplemento.RegimeEspecialEstornoICMS - apuracao.EstornoCredito;
                dbContext.SaveChanges();
            }
            
            // Remove only marks the record for deletion. The deletions are written by the
            // SaveChanges after the loop.
            dbContext.Remove(apuracao);
        }
        
        dbContext.SaveChanges();
        return true;
    }
}
