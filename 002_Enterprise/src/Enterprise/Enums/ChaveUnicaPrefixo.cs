/*
 * Unique key kinds, each with a two-letter prefix held in its Description attribute.
 */
#region

using System.ComponentModel;

#endregion

namespace Enterprise;

public enum ChaveUnicaPrefixo
{
    [Description("PD")]
    PedidoSaidaVenda,

    [Description("LI")]
    LoteInternoProduto,

    [Description("NL")]
    NumeroLista,

    [Description("NO")]
    NumeroOrdem
}
