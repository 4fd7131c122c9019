
namespace Enterprise
{
    /// <summary>
    /// Values run from 1 to 4; zero, the default, is not a member.
    /// </summary>
    public enum TipoContaAtivoFixo
    {
        /// <summary>
        /// 1 - Imobilizado
        /// </summary>
        Imobilizacao = 1,
        /// <summary>
        /// 2 - Realização
        /// </summary>
        Realizacao = 2,
        /// <summary>
        /// 3 - Correção Monetária
        /// </summary>
        CorrecaoMonetaria = 3,
        /// <summary>
        /// 4 - Outros
        /// </summary>
        Outros = 4
    }

}
