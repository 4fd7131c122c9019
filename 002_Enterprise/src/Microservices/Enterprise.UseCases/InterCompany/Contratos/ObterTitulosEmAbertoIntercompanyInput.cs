/*
 * Query criteria for open intercompany receivable and payable titles, plus page size and page
 * number. Every field is nullable, as are the items in both id lists.
 */
using System;
using System.Collections.Generic;

namespace Enterprise.UseCases.InterCompany.Contratos
{
    public record ObterTitulosEmAbertoIntercompanyInput
    {
        public List<int?> EmitenteContaReceber { get; set; }

        public DateTime? EmissaoContaReceber { get; set; }

        public DateTime? VencimentoContaReceber { get; set; }

        public List<int?> DestinatarioContaPagar { get; set; }

        public DateTime? EmissaoContaPagar { get; set; }

        public DateTime? VencimentoContaPagar { get; set; }

        public int? TamanhoPagina { get; set; }

        public int? NumeroPagina { get; set; }
    }
}
