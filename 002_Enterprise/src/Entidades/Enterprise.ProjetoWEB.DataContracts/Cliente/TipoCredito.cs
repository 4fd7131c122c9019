using Enterprise.ProjetoWeb.Core;

namespace Enterprise
{
    /// <summary>
    /// Enumerador que representa o tipo de crédito a saúde financeira de um cliente recebedor.
    /// </summary>
    public enum TipoCredito
    {
        /// <summary>
        /// 0 - Crédito normal
        /// </summary>
        [StringValue("1", Description = "Normal")]
        Normal = 0,

        /// <summary>
        /// 1 - Crédito bloqueado
        /// </summary>
        [StringValue("2", Description = "Bloqueado")]
        Bloqueado = 1,

        /// <summary>
        /// 2 - Crédito liberado
        /// </summary>
        [StringValue("3", Description = "Liberado")]
        Liberado = 2,

        /// <summary>
        /// 3 - Crédito não definido
        /// </summary>
        [StringValue("4", Description = "Não definido")]
        NaoDefinido = 3
    }
}
