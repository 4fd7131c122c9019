/*
 * Three item billing states where each integer 0, 1 and 2 equals its StringValue code, each paired
 * with a Portuguese Description.
 */
using Enterprise.ProjetoWeb.Core;

namespace Enterprise
{
    public enum SituacaoDeFaturamentoItemPedido
    {
        [StringValue("0", Description = "Não Faturado")]
        NaoFaturado = 0,
        [StringValue("1", Description = "Faturado")]
        Faturado = 1,
        [StringValue("2", Description = "Cancelado")]
        Cancelado = 2
    }
}
