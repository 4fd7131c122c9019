/*
 * Defines records that take one integer entity id and return a Uf string, which starts as an empty
 * string rather than null.
 */
using System.Dynamic;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Enterprise.DB;
using Enterprise.Utils;


namespace Enterprise.UseCases.CalcularPreco
{
  public record ObterUfPorEntidadeInput
  {
    public int OidEntidade { get; set; }
  }

  public record ObterUfPorEntidadeOutput
  {
    public string Uf { get; set; } = "";
  }
}
