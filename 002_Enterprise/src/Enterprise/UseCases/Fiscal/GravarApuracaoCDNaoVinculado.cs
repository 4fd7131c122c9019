/*
 * Records not-linked CD apportionment entries and updates the ICMS reversal amount on the related
 * entry invoice item complement, in one transaction. Each input entry is matched to a complement
 * by entry order number and item. On a match, a new ApuracaoCdNaoVinculado is added,
 * RegimeEspecialEstornoICMS is either increased or replaced, and the changes are saved. The first
 * entry without a matching complement stops the batch, and Executar then rolls back the whole
 * transaction instead of committing.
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
using System.Linq;
using System.Transactions;
using Enterprise.Utils;

namespace Enterprise.UseCases.Fiscal;

public class GravarApuracaoCDNaoVinculado
{
    public ResultadoOperacao<bool> Executar(List<GravarApuracaoCdNaoVinculadoInput> input, EnterpriseDBContext dbContext, ITransactionContext transactionContext)
    {
        try
        {
            transactionContext.BeginTransaction(dbContext);
            var resultado = new ResultadoOperacao<bool>
            {
                Status = StatusOperacao.SUCESSO,
                Resultado = _GravarLista(input, dbContext),
                Erro = null
            };
            // When _GravarLista returns false, the transaction is rolled back, but the returned
            // result still has Status SUCESSO with Resultado false. Callers must check Resultado
            // to detect the failure.
            if (resultado.Resultado)
            {
                transactionContext.Commit();
            }
            else
            {
                transactionContext.Rollback();
            }
            return resultado;
        }
        catch (Exception ex)
        {
            transactionContext.Rollback();
            return ObterResultadoOperacaoParaExcecao<bool>.Obter(ex);
        }
    }

    private bool _GravarLista(List<GravarApuracaoCdNaoVinculadoInput> input, EnterpriseDBContext dbContext)
    {
        // Once result turns false, the loop keeps running but does nothing for the remaining
        // entries. The entries already saved are undone by the Rollback in Executar.
        var result = true;
        
        foreach (var item in input)
        {
            if (result)
            {
                // Match on entry order number and entry item. The output fields are only copied
                // into the new record.
                var itemNotaFiscalEntradaComplemento = dbContext.ItensNotaFiscalEntradaComplemento.FirstOrDefault(p => p.NumeroOrdem == item.NumOrdEntrada && p.Item == item.ItemEntrada);
                if (itemNotaFiscalEntradaComplemento != null)
                {
                    var apuracao = new ApuracaoCdNaoVinculado
                    {
                        Filial = item.Filial,
                        DataInicial = item.DataInicial,
                        DataFinal = item.DataFinal,
                        CodigoProduto = item.CodPro,
                        NumeroDeOrdemSaida = item.NumOrdSaida,
                        ItemSaida = item.ItemSaida,
                        QuantidadeEstornoSaida = item.QtdeEstornoSaida,
                        NumeroDeOrdemEntrada = item.NumOrdEntrada,
                        ItemEntrada = item.ItemEntrada,
                        QuantidadeEstornoEntrada = item.QtdeEstornoEntrada,
                        EstornoCredito = item.EstornoCredito
                    };
                    dbContext.Add(apuracao);
                    // For "C" the credit accumulates, so 100 plus 30 gives 130. Any other value,
                    // including null, replaces the stored amount with 30.
                    if (item.TipoOperacao == "C")
                    {
                        itemNotaFiscalEntradaComplemento.RegimeEspecialEstornoICMS = itemNotaFiscalEntradaComplemento.RegimeEspecialEstornoICMS + item.EstornoCredito;
                    }
                    else
                    {
                        itemNotaFiscalEntradaComplemento.RegimeEspecialEstornoICMS = item.EstornoCredito;
                    }
                    // Saves the new record and the complement change for each entry.
                    dbContext.SaveChanges();
                }
                else
                {
                    result = false;
                }
            }
        }
        return result;
    }
}

/// <summary>
/// Each field maps directly to a column of ApuracaoCdNaoVinculado, except TipoOperacao, which only
/// chooses between adding to and replacing the complement's reversal amount.
/// </summary>
public record GravarApuracaoCdNaoVinculadoInput
{
    public string Filial {get;set;}
    public DateTime DataInicial {get;set;}
    public DateTime DataFinal {get;set;}
    public string CodPro {get;set;}
    public int NumOrdSaida {get;set;}
    public string ItemSaida {get;set;}
    public decimal QtdeEstornoSaida {get;set;}
    public int NumOrdEntrada {get;set;}
    public string ItemEntrada {get;set;}
    public decimal QtdeEstornoEntrada {get;set; }
    public decimal EstornoCredito {get; set; }
    public string TipoOperacao { get; set; }
};
