/*
 * Defines the request and response shapes for adding to a composition list. The input carries the
 * current list plus value fields matching ItemComposicao, and the output carries the resulting
 * list.
 */
using System.Collections.Generic;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Enterprise.DB;
using Enterprise.Utils;


namespace Enterprise.UseCases.CalcularPreco
{
  public record InserirComposicaoInput
  {
    public List<ItemComposicao> Composicoes { get; set; } = new List<ItemComposicao>();
    public int OidTipoPesquisa { get; set; }
    public decimal Valor { get; set; }
    /// <summary>
    /// This is nullable here, while ItemComposicao.OidCalculo is a plain int.
    /// </summary>
    public int? OidCalculo { get; set; }
    /// <summary>
    /// This defaults to 1 unless set, the same default as in ItemComposicao.
    /// </summary>
    public decimal PercBaseCalcIpi { get; set; } = 1;
  }

  public record InserirComposicaoOutput
  {
    public List<ItemComposicao> Composicoes { get; set; } = new List<ItemComposicao>();
  }
}
