/*
 * Creates one pending confirmation-control record for each output invoice item of a given order
 * number, in one transaction. Each record takes the order number, the order number and item from
 * the item's invoice, the user, and the database server time. An exception rolls back every insert
 * and is returned as a failure result. An order number of zero or less inserts nothing and still
 * returns true.
 */
using Enterprise.DB;
using Enterprise.DB.TransactionContext;
using Enterprise.Models;
using Enterprise.UseCases;
using Enterprise.Utils;
using Microsoft.EntityFrameworkCore;
using System;
using System.Data;
using System.Linq;
using System.Transactions;
using Enterprise.Utils;

namespace Enterprise.UseCases.Fiscal;

public class InserirControleConfirmacaoNF
{
    public ResultadoOperacao<bool> Executar(int NumeroOrdem, int OidUsuario, EnterpriseDBContext dbContext, ITransactionContext transactionContext)
    {
        try
        {
            transactionContext.BeginTransaction(dbContext);
            var resultado = new ResultadoOperacao<bool>
            {
                Status = StatusOperacao.SUCESSO,
                Resultado = _Inserir(NumeroOrdem, OidUsuario, dbContext),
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

    private bool _Inserir(int NumeroOrdem, int OidUsuario, EnterpriseDBContext dbContext)
    {
        if (NumeroOrdem > 0)
        {
            // Include loads each item's Nota so that NumeroPedido can be read from it. An order
            // with no items inserts nothing.
            var itensNotasFiscaisSaida = dbContext.ItensNotasFiscaisSaidas.Include(x => x.Nota).Where(x => x.NumeroOrdem == NumeroOrdem).ToList();
            foreach (var itemNotaFiscalSaida in itensNotasFiscaisSaida)
            {
                // Server time is read again for each item, so rows from one call can differ
                // slightly in AtualizadoEm.
                var obterDataHoraBD = new ObterDataHoraBD();
                DateTime dataServidor = obterDataHoraBD.Executar(dbContext);
                var ControleConfirmacao = new ControleConfirmacaoNF()
                {
                    NumeroOrdem = itemNotaFiscalSaida.NumeroOrdem,
                    NumeroPedido = itemNotaFiscalSaida.Nota.NumeroPedido,
                    ItemPedido = (int)itemNotaFiscalSaida.ItemPedido,
                    UsuarioOid = OidUsuario,
                    StatusNF = StatusConfirmacacaoNF.Pendente,
                    AtualizadoEm = dataServidor,
                };
                dbContext.ControleConfirmacoesNF.Add(ControleConfirmacao);
                // Each call adds a new row per item. Existing rows for the same order are not
                // looked up, and every row is saved as it is added.
                dbContext.SaveChanges();
            }
        }
        return true;
    }
}
