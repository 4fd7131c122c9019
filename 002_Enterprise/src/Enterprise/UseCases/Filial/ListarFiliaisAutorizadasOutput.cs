/*
 * Result wrapper holding the list of branches authorized for a user.
 */
using System.Collections.Generic;

namespace Enterprise.UseCases.Filial
{
    public record ListarFiliaisAutorizadasOutput
    {
        public List<FilialAutorizadaOutput> Filiais { get; set; }
    }
}
