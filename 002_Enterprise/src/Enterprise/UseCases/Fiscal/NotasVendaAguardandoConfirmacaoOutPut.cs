/*
 * Wraps the list of items returned in a successful result by the pending-confirmation sale invoice
 * listing.
 */
using System.Collections.Generic;

namespace Enterprise.UseCases.Fiscal
{
    public record NotasVendaAguardandoConfirmacaoOutPut
    {
        public List<NotasVendaAguardandoConfirmacaoOutPutItem> ListaNotasVendaAguardandoConfirmacao { get; set; }
    }
}
