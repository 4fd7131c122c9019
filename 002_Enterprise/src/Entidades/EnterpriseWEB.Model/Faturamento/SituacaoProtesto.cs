/*
 * Protest states whose integers 0 to 3 equal their StringValue codes; NaoProtestado is the default
 * zero value.
 */
using Enterprise.ProjetoWeb.Core;


namespace Enterprise
{
    public enum SituacaoProtesto
    {
        [StringValue("0", Description = "")]
        NaoProtestado = 0,
        [StringValue("1", Description = "Em Cartório")]
        EmCartorio = 1,
        [StringValue("2", Description = "Protestado")]
        Protestado = 2,
        [StringValue("3", Description = "Em Juízo")]
        EmJuizo = 3
    }
}
