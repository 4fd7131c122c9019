/*
 * Forecast states whose StringValue codes equal their integers, including the negative codes "-1"
 * and "-3" for the two pending states, whose integers are the negatives of Previsto (1) and
 * Confirmado (3).
 */
using System.ComponentModel;
using Enterprise.ProjetoWeb.Core;

namespace Enterprise
{
    public enum SituacaoPrevisao
    {
        [StringValue("1", Description = "Previsto")]
        Previsto = 1,

        [StringValue("2", Description = "Consolidado")]
        Consolidado = 2,

        [StringValue("3", Description = "Confirmado")]
        Confirmado = 3,

        [StringValue("4", Description = "Liberado")]
        Liberado = 4,

        [StringValue("-1", Description = "Pendente Previsto")]
        PendentePrevisto = -1,

        [StringValue("-3", Description = "Pendente Confirmado")]
        PendenteConfirmado = -3
    }
}
