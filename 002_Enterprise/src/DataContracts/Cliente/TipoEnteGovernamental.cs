using Enterprise.ProjetoWeb.Core;

namespace Enterprise
{
    /// <summary>
    /// Each StringValue code is the enum number as text, so "1" matches Uniao = 1. Zero, the
    /// default, is not a member.
    /// </summary>
    public enum TipoEnteGovernamental
    {
        /// <summary>
        /// 1 - União
        /// </summary>
        [StringValue("1", Description = "União")]
        Uniao = 1,

        /// <summary>
        /// 2 - Estado
        /// </summary>
        [StringValue("2", Description = "Estado")]
        Estado = 2,

        /// <summary>
        /// 3 - Distrito Federal
        /// </summary>
        [StringValue("3", Description = "Distrito Federal")]
        DistritoFederal = 3,

        /// <summary>
        /// 4 - Município
        /// </summary>
        [StringValue("4", Description = "Município")]
        Municipio = 4
    }
}
