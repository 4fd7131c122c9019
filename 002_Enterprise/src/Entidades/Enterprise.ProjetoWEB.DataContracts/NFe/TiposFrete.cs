/*
 * Freight responsibility options whose StringValue Value codes match their integers 1, 2, 3 and 9;
 * the values 4 to 8 have no member.
 */
using Enterprise.ProjetoWeb.Core;

namespace Enterprise
{
    public enum TiposFrete
    {
        [StringValue(Value = "1", Description = "Por conta do emitente")]
        PorContaEmitente = 1,

        [StringValue(Value = "2", Description = "Por conta do destinatário")]
        PorContaDestinatario = 2,

        [StringValue(Value = "3", Description = "Por conta de terceiros")]
        PorContaTerceiros = 3,

        [StringValue(Value = "9", Description = "Sem frete")]
        SemFrete = 9
    }
}
