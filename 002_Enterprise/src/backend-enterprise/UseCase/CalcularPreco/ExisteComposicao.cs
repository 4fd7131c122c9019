/*
 * Reports the index of the first composition item whose OidTipoPesquisa equals the requested one,
 * or -1 if there is none. Executar wraps the search in a success result. Any exception, such as
 * from a null list, goes through the shared exception-to-result helper. For ids [7, 9] and a
 * target of 9, Posicao is 1.
 */
using System;
using System.Collections.Generic;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Enterprise.DB;
using Enterprise.Utils;


namespace Enterprise.UseCases.CalcularPreco
{
  public class ExisteComposicao : IExisteComposicao
  {
    public ResultadoOperacao<ExisteComposicaoOutput> Executar(
      ExisteComposicaoInput dados,
      EnterpriseDBContext dbContext
    ) {
      try {
        var posicao = _BuscarPosicao(dados.Composicoes, dados.OidTipoPesquisa); // retorna -1 senão achar

        var resultado = new ResultadoOperacao<ExisteComposicaoOutput>() {
          Status = StatusOperacao.SUCESSO,
          Resultado = new ExisteComposicaoOutput() { Posicao = posicao }
        };

        return resultado;
      }
      catch(Exception ex) {
        return ObterResultadoOperacaoParaExcecao<ExisteComposicaoOutput>.Obter(ex);
      }
    }

    /// <summary>
    /// This is a linear scan that returns at the first match, so for duplicate ids the lowest index
    /// wins. It returns -1 for an empty list.
    /// </summary>
    internal static int _BuscarPosicao(List<ItemComposicao> composicoes, int oidTipoPesquisa) {
      var result = -1;
      for(var i = 0; i < composicoes.Count; i++) 
        if (composicoes[i].OidTipoPesquisa == oidTipoPesquisa) return i;
      return result;
    }
  }
}
