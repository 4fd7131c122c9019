/*
 * Quote types whose StringValue Value codes are short text tags (VEN, OUT, TRA, REST) rather than
 * their integers 0 to 3; Venda is the default.
 */
using Enterprise.ProjetoWeb.Core;

namespace Enterprise
{
    public enum TiposOrcamento
    {
        [StringValue(Description = "Venda", Value = "VEN")]
        Venda = 0,

        [StringValue(Description = "Outras Saídas", Value = "OUT")]
        OutrasSaidas = 1,

        [StringValue(Description = "Transferências", Value = "TRA")]
        Transferencias = 2,

        [StringValue(Description = "Importação REST", Value = "REST")]
        VendaRest = 3
    }
}
