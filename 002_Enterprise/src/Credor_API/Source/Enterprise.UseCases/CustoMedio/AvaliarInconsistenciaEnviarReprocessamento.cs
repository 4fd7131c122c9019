/*
 * Declares result shapes for an inconsistency check: a partial record for the overall output, with
 * no members here, and a record that pairs an item with a product code and a description.
 */
using Enterprise.DB;
using Enterprise.Models;
using Enterprise.Utils;
using Microsoft.EntityFrameworkCore;

namespace Enterprise.UseCases.CustoMedio
{
    public partial class AvaliarInconsistenciaEnviarReprocessamento : IAvaliarInconsistenciaEnviarReprocessamento
    {
        public partial record OutputInconsistencia
        {
        }
        public record OutputInconsistenciaItem
        {
            public string Item { get; set; }
            public string CodigoProduto { get; set; }
            public string Descricao { get; set; }
        }
    }
}
