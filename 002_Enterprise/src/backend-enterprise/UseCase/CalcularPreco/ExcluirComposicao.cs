/*
 * Removes the first composition item whose OidTipoPesquisa matches the request from a copy of the
 * incoming list, and returns that list with a flag saying whether anything was removed. For
 * example, with ids [3, 5, 3] and a target of 3, the result is [5, 3] and Removido is true. Only
 * the first match is removed. Any exception is turned into an error result instead of being
 * thrown.
 */
using System;
using System.Collections.Generic;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Enterprise.DB;
using Enterprise.Utils;


namespace Enterprise.UseCases.CalcularPreco
{
  public class ExcluirComposicao : IExcluirComposicao
  {
    public ResultadoOperacao<ExcluirComposicaoOutput> Executar(
      ExcluirComposicaoInput dados,
      EnterpriseDBContext dbContext
    ) {
      try {
        // The copy leaves the caller's list as it was. The items inside are the same objects. A
        // null list makes this constructor throw, and the catch below turns that into an error
        // result.
        var composicoes = new List<ItemComposicao>(dados.Composicoes);
        var encontrou = false;
        
        var index = composicoes.FindIndex(x => x.OidTipoPesquisa == dados.OidTipoPesquisa);
        // FindIndex returns -1 when nothing matches. The list then comes back unchanged and
        // Removido stays false.
        if (index >= 0) {
          composicoes.RemoveAt(index);
          encontrou = true;
        }

        var resultado = new ResultadoOperacao<ExcluirComposicaoOutput>() {
          Status = StatusOperacao.SUCESSO,
          Resultado = new ExcluirComposicaoOutput() {
            Composicoes = composicoes,
            Removido = encontrou
          }
        };

        return resultado;
      }
      catch(Exception ex) {
        return ObterResultadoOperacaoParaExcecao<ExcluirComposicaoOutput>.Obter(ex);
      }
    }
  }
}
