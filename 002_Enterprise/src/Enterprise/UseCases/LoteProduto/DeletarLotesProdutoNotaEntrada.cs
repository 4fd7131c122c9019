/*
 * Removes the lot records tied to one product on an entry invoice, found by its order number,
 * after a chain of checks on the invoice and its items. Executar opens a transaction and runs
 * _ExecutarValidacoes. On failure it builds an E000A error carrying the validation message;
 * otherwise it calls _ContinuarAposValidacoes, which deletes the matching lot exits and lots and
 * writes one history row per deleted lot. The invoice, lot and lot-exit lookups are function
 * fields built through MemoizeOneArgument, and both the validation and deletion steps call them
 * with the same tuples.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Enterprise.DB;
using Enterprise.DB.TransactionContext;
using Enterprise.Models;
using Enterprise.UseCases.Erros;
using Enterprise.Utils;
using Enterprise.Validacoes;
using Microsoft.EntityFrameworkCore;

namespace Enterprise.UseCases.LoteProduto
{
  public class DeletarLotesProdutoNotaEntrada
  {
    /// <summary>
    /// Resultado is true only when the deletion branch ran. The transaction is committed both after
    /// a deletion and after a validation failure. Any exception rolls it back and is turned into a
    /// result by ObterResultadoOperacaoParaExcecao.
    /// </summary>
    public ResultadoOperacao<bool> Executar(int numeroOrdem, string codigoProduto, int oidUsuario, EnterpriseDBContext dbContext, ITransactionContext transactionContext) 
    {
      try 
      {
        // The transaction starts before validation, so the reads in the checks and the later
        // writes run inside the same transaction.
        transactionContext.BeginTransaction(dbContext);
        var resultadoValidacoes = _ExecutarValidacoes(
          numeroOrdem,
          codigoProduto,
          oidUsuario,
          dbContext
        );

        // On failure, the pipeline's message fills the %mensagem placeholder of the E000A message
        // template.
        ResultadoOperacao<bool> resultado = !resultadoValidacoes.DadosValidos 
        ? new ResultadoOperacao<bool>() 
          {
            Resultado = false,
            Status = StatusOperacao.ERRO,
            Erro = new ErroSistema() 
            {
              CodigoErro = "E000A",
              Mensagem = new ObterMensagemErro().Executar(
                "E000A",
                new Dictionary<string, string>()
                {
                  {"%mensagem", resultadoValidacoes.Mensagem}
                }
              )
            }
          }
        : _ContinuarAposValidacoes(
          numeroOrdem,
          codigoProduto,
          dbContext,
          oidUsuario,
          transactionContext
        );

        transactionContext.Commit();
        return resultado;
      }
      catch(Exception e) 
      {
        transactionContext.Rollback();
        return ObterResultadoOperacaoParaExcecao<bool>.Obter(e);
      }
    }

    #region Métodos utilizados pelo método Executar

    #region Validações

    /// <summary>
    /// Rules are added in order to a PipelineValidacoes over (numeroOrdem, codigoProduto). The
    /// invoice is loaded once up front so every rule can inspect it.
    /// </summary>
    public ResultadoValidacao<(int, string)> _ExecutarValidacoes(int numeroOrdem, string codigoProduto, int oidUsuario, EnterpriseDBContext dbContext)
    {
      var nota = _ObterNota((numeroOrdem, dbContext));

      // Besides the argument checks, the invoice must exist, be uncancelled, be confirmed
      // (Atualizado) and carry the product. IntegracaoEstoque must be non-blank and differ from
      // "0". The TPO rule looks only at the first character, so "6102" passes and "1102" fails.
      // The item rule fails if any item of the product has EstoqueAtualizado true, with null
      // counted as false. The last rule needs at least one lot and at least one lot exit for the
      // product, order number and branch.
      return new PipelineValidacoes<(int, string)>((numeroOrdem, codigoProduto))
        .Adicionar(_ =>
            numeroOrdem > 0
          , "O numeroOrdem deve ser maior que 0.")
        .Adicionar(_ =>
            !string.IsNullOrWhiteSpace(codigoProduto)
          , "É obrigatório informar o código do produto.")
        .Adicionar(_ =>
            nota != null
          , _ => $"Nota não encontrada para numeroOrdem {numeroOrdem}.")
        .Adicionar(_ =>
            !nota.DataCancelamento.HasValue
          , _ => $"Nota numeroOrdem {numeroOrdem} encontra-se cancelada.")
        .Adicionar(_ =>
            !string.IsNullOrWhiteSpace(nota.IntegracaoEstoque)
            && _ObterNota((numeroOrdem, dbContext)).IntegracaoEstoque != "0"
          , _ => $"Nota numeroOrdem {numeroOrdem} não está integrada com controle de estoque.")
        .Adicionar(_ =>
            nota.Atualizado.GetValueOrDefault()
          , _ => $"Nota numeroOrdem {numeroOrdem} não foi confirmada.")
        .Adicionar(_ => 
          nota.TPO.Substring(0, 1) == "6"
          || nota.TPO.Substring(0, 1) == "9",
           _ => $"Nota numeroOrdem {numeroOrdem} não é uma nota de 'devolução de venda' ou 'entrada por transferência'.")
        .Adicionar(_ => 
          _ValidarProdutoExisteNota(nota, codigoProduto), 
          _ => $"O produto [{codigoProduto}], não existe na nota de numeroOrdem [{numeroOrdem}].")
        .Adicionar(_ =>
            nota.ItensNota.Where(x => x.CodigoProduto == codigoProduto && x.EstoqueAtualizado.GetValueOrDefault()).FirstOrDefault() == null
          , _ => "O item da nota fiscal precisa estar pendente de atualização de estoque (ITNFEntCad.AtuaItem = 0)")
        .Adicionar(_ =>
        _BuscarLotes((codigoProduto, nota, dbContext)).Count > 0
        && _BuscarSaidasLote((codigoProduto, nota, dbContext)).Count > 0
          , _ => $"Deve existir lote registrado para a NF (Lote e SaidaLote), considerando a chave Filial, NumOrd, CodPro."
        )
        .Executar();
    }

    /// <summary>
    /// Matching is exact string equality against the invoice item codes, so a code that differs in
    /// case or spacing is not found.
    /// </summary>
    public bool _ValidarProdutoExisteNota(NotaFiscalEntrada nota, string codigoProduto)
    {
      return _ObterListaProdutosNota(nota).Contains(codigoProduto);
    }

    #endregion
    #region Métodos

    /// <summary>
    /// Reloads the invoice and the matching lots and lot exits, then marks the exits for removal.
    /// It saves everything with a single SaveChanges inside the caller's transaction.
    /// </summary>
    public ResultadoOperacao<bool> _ContinuarAposValidacoes(int numeroOrdem, string codigoProduto, EnterpriseDBContext dbContext, int oidUsuario, ITransactionContext transactionContext) 
    {
      var nota = _ObterNota((numeroOrdem, dbContext));

      var lotes = _BuscarLotes((codigoProduto, nota, dbContext));
      var saidasLote = _BuscarSaidasLote((codigoProduto, nota, dbContext));

      saidasLote.ForEach(saidaLote => {
        dbContext.Remove(saidaLote);
      });

      lotes.ForEach(lote => {
        // The history row is built from the lot's values before the lot is marked for removal. Its
        // timestamp comes from ObterDataHoraBD, which is queried once per lot.
        dbContext.Add(_GerarHistoricoLoteProduto(lote, oidUsuario, dbContext));
        dbContext.Remove(lote);
      });
      dbContext.SaveChanges();

      return new ResultadoOperacao<bool>()
      {
        Resultado = true,
        Status = StatusOperacao.SUCESSO
      };
    }

    /// <summary>
    /// Copies the product and internal lot code from the lot. The history text holds the trimmed
    /// lot, branch, internal lot, product, quantity and order number; Lote must be non-null for
    /// Trim.
    /// </summary>
    public HistoricoLoteProduto _GerarHistoricoLoteProduto(Enterprise.Models.LoteProduto lote, int oidUsuario, EnterpriseDBContext dbContext) 
    {
      return new HistoricoLoteProduto()
      {
        CodigoProduto = lote.CodigoProduto,
        LoteInterno = lote.LoteInterno,
        Historico = $"Exclusão em SaidaLote \"{lote.Lote.Trim()}\" ({lote.CodigoFilial}, {lote.LoteInterno}, {lote.CodigoProduto}, {lote.Quantidade} 1)  [POST: NotaFiscalEntrada/{lote.NumeroOrdem}/MovimentarFluxoLote]",
        Data = new ObterDataHoraBD().Executar(dbContext),
        UsuarioOid = oidUsuario
      };
    }

    /// <summary>
    /// Looks up a lot by lot code, branch and order number. SingleOrDefault returns null when none
    /// match and throws if more than one does.
    /// </summary>
    public Enterprise.Models.LoteProduto _BuscarLoteComLoteNota(string lote, string codigoFilial, int numeroOrdem, EnterpriseDBContext dbContext) 
    {
      return dbContext.LotesProdutos.Where(x => x.Lote == lote && x.CodigoFilial == codigoFilial && x.NumeroOrdem == numeroOrdem).SingleOrDefault();
    }

    #endregion
    #region Memoize

    /// <summary>
    /// Loads the invoice by order number with its items, each item's product and that product's
    /// Complemento. SingleOrDefault throws if more than one invoice has the number.
    /// </summary>
    private Func<(int, EnterpriseDBContext), NotaFiscalEntrada> _ObterNota =
    new MemoizeOneArgument<(int, EnterpriseDBContext), NotaFiscalEntrada>((input) =>
    {
      return input.Item2.NotasFiscaisEntradas
                .Include(x => x.ItensNota)
                .ThenInclude(x => x.Produto)
                .ThenInclude(y => y.Complemento)
                .Where(x => x.NumeroOrdem == input.Item1).SingleOrDefault();
    }).Memoize();

    /// <summary>
    /// Projects the item product codes. It yields null instead of a list when ItensNota is null.
    /// </summary>
    private Func<NotaFiscalEntrada, List<string>> _ObterListaProdutosNota =
    new MemoizeOneArgument<NotaFiscalEntrada, List<string>>((nota) =>
    {
      return nota.ItensNota?.Select(x => x.CodigoProduto).ToList();
    }).Memoize();

    /// <summary>
    /// Returns the lots whose product equals the given code and whose order number and branch equal
    /// the invoice's.
    /// </summary>
    private Func<(string, NotaFiscalEntrada, EnterpriseDBContext) , List<Enterprise.Models.LoteProduto>> _BuscarLotes =
      new MemoizeOneArgument<(string, NotaFiscalEntrada, EnterpriseDBContext) , List<Enterprise.Models.LoteProduto>>((input) => 
        {
          return input.Item3.LotesProdutos.Where(x => 
            x.CodigoProduto == input.Item1 
            && x.NumeroOrdem == input.Item2.NumeroOrdem
            && x.CodigoFilial == input.Item2.CodigoFilial).ToList();
        }).Memoize();

  /// <summary>
  /// Filters lot exits on the same product, order number and branch key as _BuscarLotes, so both
  /// sets refer to one invoice line.
  /// </summary>
  private Func<(string, NotaFiscalEntrada, EnterpriseDBContext) , List<MovimentacaoLoteProduto>> _BuscarSaidasLote =
      new MemoizeOneArgument<(string, NotaFiscalEntrada, EnterpriseDBContext) , List<MovimentacaoLoteProduto>>((input) => 
        {
          return input.Item3.MovimentacoesLotesProdutos.Where(
            x => x.CodigoProduto == input.Item1 
            && x.NumeroOrdem == input.Item2.NumeroOrdem
            && x.CodigoFilial == input.Item2.CodigoFilial
          ).ToList();
        }).Memoize();

    #endregion
    #endregion
  }
}
