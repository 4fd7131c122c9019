/*
 * Defines an empty request record and a response whose composition list starts as a new empty
 * list.
 */
using System.Collections.Generic;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Enterprise.DB;
using Enterprise.Utils;


namespace Enterprise.UseCases.CalcularPreco
{
  public record LimparComposicaoInput {}

  public record LimparComposicaoOutput
  {
    public List<ItemComposicao> Composicoes { get; set; } = new List<ItemComposicao>();
  }
}
