/*
 * Inserts eventual ICMS fiscal-book operations from a list, in one transaction. Each entry
 * receives a three-digit sequence number that is the next free value for its branch, reference
 * month, reference year and operation type. After the number is computed, the row is added and
 * saved before the next entry is handled. An exception, such as a stored sequence that is not
 * numeric, rolls back every insert and is returned as a failure result.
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

public class InserirOperacaoEventualICMSLivroFiscal
{
    public ResultadoOperacao<bool> Executar(List<OperacaoEventualICMSLivroFiscalInput> input, EnterpriseDBContext dbContext, ITransactionContext transactionContext)
    {
        try
        {
            transactionContext.BeginTransaction(dbContext);
            var resultado = new ResultadoOperacao<bool>
            {
                Status = StatusOperacao.SUCESSO,
                Resultado = _InserirLista(input, dbContext),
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

    private bool _InserirLista(List<OperacaoEventualICMSLivroFiscalInput> input, EnterpriseDBContext dbContext)
    {
        var result = true;
        foreach (var item in input)
        {
            if (result)
            {
                // The sequence is read from the database, so the SaveChanges at the end of each
                // iteration is needed. With it, two entries with the same key in one list get
                // "001" and then "002"; without it, both would get "001".
                var sequencialOperacao = _ObterSequencialOperacao(dbContext, item.Filial, item.MesRef, item.AnoRef, item.TipOper);
                var newOperacaoEventualICMSLivroFiscal = new OperacaoEventualICMSLivroFiscal
                {
                    Filial = item.Filial,
                    TipoOperacao = item.TipOper,
                    MesReferencia = item.MesRef,
                    AnoReferencia = item.AnoRef,
                    SequencialOperacao = sequencialOperacao,
                    Descricao = item.Descricao,
                    Valor = item.Valor,
                    CodigoAjusteApuracao = item.Cod_Aj_Apur,
                    TipoImposto = item.TipoImposto,
                    NumeroOrdem = item.NumOrd,
                    FlagCriacao = item.FlagCriacao,
                    BloquearSPED = item.BloquearSPED
                };
                dbContext.Add(newOperacaoEventualICMSLivroFiscal);
                dbContext.SaveChanges();
            }
        }
        dbContext.SaveChanges();
        return result;
    }
    
    /// <summary>
    /// Loads every row for the key and parses SequencialOperacao in memory. Example: existing "001"
    /// and "007" give a maximum of 7, so the result is "008".
    /// </summary>
    private string _ObterSequencialOperacao(EnterpriseDBContext dbContext, string filial, string mesRef, string anoRef, string tipoOperacao)
    {
        var operacoesEventuaisICMSLivroFiscal  = dbContext.OperacoesEventuaisICMSLivroFiscal
            .Where(p => p.Filial == filial &&
                        p.MesReferencia == mesRef &&
                        p.AnoReferencia == anoRef &&
                        p.TipoOperacao == tipoOperacao
            ).ToList();

        // No rows yet for this branch, month, year and type, so numbering starts at "001".
        if (operacoesEventuaisICMSLivroFiscal .Count == 0)
        {
            return "001";
        }
        
        int maxCodigoOcorrencia = operacoesEventuaisICMSLivroFiscal.Max(p => Convert.ToInt32(p.SequencialOperacao));
        int Sequencial = maxCodigoOcorrencia + 1;

        // PadLeft only adds zeros up to three digits and never truncates, so 1000 stays "1000".
        return Sequencial.ToString().PadLeft(3, '0');
    }
}
