/*
 * Analytic or synthetic choice, numbered from one, with display descriptions.
 */
#region

using System.ComponentModel;

#endregion

namespace Enterprise;

public enum AnaliticoOuSintetico
{
    [Description("Analítico")]
    Analitico = 1,

    [Description("Sintético")]
    Sintetico = 2
}
