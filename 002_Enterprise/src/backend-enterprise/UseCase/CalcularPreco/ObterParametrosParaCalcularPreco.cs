/*
 * Defines the request and response records for fetching price-calculation settings. The request
 * holds two integer ids, OidEmpresa and OidFilial. The response holds seven boolean switches and
 * two decimal rates, one for PIS and one for COFINS. Unset fields keep their type defaults: false
 * and 0.
 */
using System.Dynamic;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Enterprise.DB;
using Enterprise.Utils;


namespace Enterprise.UseCases.CalcularPreco
{
  public record ObterParametrosParaCalcularPrecoInput
  {
    public int OidEmpresa { get; set; }
    public int OidFilial { get; set; }
  }

  public record ObterParametrosParaCalcularPrecoOutput
  {
    public bool ApuraIpi { get; set; }
    public bool ApuraIpiCusto { get; set; }
    public decimal AliquotaCofins { get; set; }
    public decimal AliquotaPis { get; set; }
    public bool AbaterPisCofinsNoCusto { get; set; }
    public bool AbaterIcmsNoCusto { get; set; }
    public bool TratarReducao { get; set; }
    public bool AbaterIcmsNaBasePisCofins { get; set; }
    public bool TratarPisCofins { get; set; }
  }
}
