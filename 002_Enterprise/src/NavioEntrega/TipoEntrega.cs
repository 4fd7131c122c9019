/*
 * Delivery kinds coded by the StringValue letters C, E and F while their integers run 0 to 2, so
 * letters and integers are not interchangeable.
 */
namespace Enterprise
{
    public enum TipoEntrega
    {
        /// <summary>
        /// 0 - Caixa
        /// </summary>
        [Enterprise.ProjetoWeb.Core.StringValue("C", Description = "Caixa")]
        Caixa = 0,

        /// <summary>
        /// 1 - Expedição
        /// </summary>
        [Enterprise.ProjetoWeb.Core.StringValue("E", Description = "Expedição")]
        Expedicao = 1,

        /// <summary>
        /// 2 - Futura
        /// </summary>
        [Enterprise.ProjetoWeb.Core.StringValue("F", Description = "Futura")]
        Futura = 2
    }
}
