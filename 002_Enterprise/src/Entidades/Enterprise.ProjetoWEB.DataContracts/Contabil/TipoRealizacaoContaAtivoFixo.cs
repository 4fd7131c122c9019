namespace Enterprise
{
    /// <summary>
    /// Values run from 1 to 3; zero is not a member.
    /// </summary>
    public enum TipoRealizacaoContaAtivoFixo
    {
        /// <summary>
        /// 1 - Amortização
        /// </summary>
        Amortizacao = 1,
        /// <summary>
        /// 2 - Depreciação
        /// </summary>
        Depreciacao = 2,
        /// <summary>
        /// 3 - Exaustão
        /// </summary>
        Exaustao = 3
    }
}
