using System.ComponentModel;

namespace Enterprise
{
    /// <summary>
    /// Description holds the letter codes C and R, which differ from the numeric values 0 and 1.
    /// </summary>
    public enum FinalidadeOrcamento
    {
        /// <summary>
        /// Finalidade Orcamento Consumo
        /// </summary>
        [Description("C")]
        Consumo = 0,

        /// <summary>
        /// Finalidade Orcamento Revenda
        /// </summary>
        [Description("R")]
        Revenda = 1
    }
}
