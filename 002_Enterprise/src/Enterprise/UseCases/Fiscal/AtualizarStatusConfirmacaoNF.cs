/*
 * Marks confirmation-control records as updated, all inside one transaction. Executar opens the
 * transaction on the given context, runs _AtualizarLista, and commits. Any exception rolls back
 * and is turned into a failure result by ObterResultadoOperacaoParaExcecao. For each entry with a
 * positive id, _AtualizarLista loads the matching record, stamps it with the database server time
 * and the given user, sets StatusNF to 1, and saves. Entries with an id of zero or less, and ids
 * with no record, are skipped without error, so the result is true even when nothing changed.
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

public class AtualizarStatusConfirmacaoNF
{
    public ResultadoOperacao<bool> Executar(List<AtualizarStatusConfirmacaoNFInput> input, EnterpriseDBContext dbContext, ITransactionContext transactionContext)
    {
        try
        {
            // The transaction is opened before _AtualizarLista runs, so the per-item SaveChanges
            // calls belong to it and the Rollback below can undo them if a later item throws.
            transactionContext.BeginTransaction(dbContext);
            var resultado = new ResultadoOperacao<bool>
            {
                Status = StatusOperacao.SUCESSO,
                Resultado = _AtualizarLista(input, dbContext),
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

    private bool _AtualizarLista( List<AtualizarStatusConfirmacaoNFInput> input, EnterpriseDBContext dbContext)
    {
        foreach (var item in input)
        {
            if (item.IdControleConfirmacaoNF > 0)
            {
                // Server time is read again for each qualifying entry, so records in one batch can
                // carry slightly different timestamps.
                var obterDataHoraBD = new ObterDataHoraBD();
                DateTime dataServidor = obterDataHoraBD.Executar(dbContext);
                
                var controleConfirmacao = dbContext.ControleConfirmacoesNF.FirstOrDefault(p => p.Id == item.IdControleConfirmacaoNF);
                if (controleConfirmacao != null)
                {
                    controleConfirmacao.AtualizadoEm = dataServidor;
                    controleConfirmacao.UsuarioOid = item.Usuario;
                    controleConfirmacao.StatusNF = 1;
                    // Saves after each record rather than once at the end.
                    dbContext.SaveChanges();
                }
            }
        }
        return true;
    }
}

/// <summary>
/// Usuario is copied into the record's UsuarioOid.
/// </summary>
public record AtualizarStatusConfirmacaoNFInput
{ 
    public int IdControleConfirmacaoNF { get; set; }
    public int Usuario { get; set; }
}
