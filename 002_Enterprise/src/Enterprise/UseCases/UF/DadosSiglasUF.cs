/*
 * Output shapes for the UF list, where each entry pairs a row's Oid with its Sigla.
 */
using System.Collections.Generic;

namespace Enterprise.UseCases.UF {
  public record SiglaUFOutput
  {
      public int Oid { get; set; }
      public string Sigla { get; set; }
  }

  public record ListarSiglasUFOutput
  {
      public List<SiglaUFOutput> SiglasUFs { get; set; }
  }
}
