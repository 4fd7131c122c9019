/*
 * Result wrapper holding the branch list produced by ListarFiliais.
 */
using System.Collections.Generic;

namespace Enterprise.UseCases.Filial
{
    public record ListarFiliaisOutPut
    {
        public List<FilialOutPut> Filiais { get; set; }
    }
}
