/*
 * Wraps the list of CaixaBancariaOutput records returned by a listing.
 */
using System.Collections.Generic;

namespace Enterprise.UseCases.CaixaBancaria
{
    public class ListarCaixasBancariasOutput
    {
        public List<CaixaBancariaOutput> CaixaBancaria { get; set; }
    }
}
