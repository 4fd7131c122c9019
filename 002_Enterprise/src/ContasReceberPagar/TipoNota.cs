/*
 * Note direction coded by StringValue letters E and S, separate from the integers 1 and 2.
 */
using Enterprise.ProjetoWeb.Core;

namespace Enterprise
{
    public enum TipoNota
    {
        [StringValue("E", Description = "Entrada")]
        ENTRADA = 1,

        [StringValue("S", Description = "Saída")]
        SAIDA = 2
    }
}
