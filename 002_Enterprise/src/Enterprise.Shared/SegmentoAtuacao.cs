/*
 * Market segment, 1 for wholesale and 2 for retail, each labelled through Description.
 */
using System.ComponentModel;

namespace Enterprise
{
    public enum SegmentoAtuacao
    {
        [Description("Atacado")]
        Atacado = 1,
        [Description("Varejo")]
        Varejo = 2
    }
}
