namespace Enterprise
{
    /// <summary>
    /// Lista os tipos de dias diferentes que um parceiro pode ter configurado
    /// </summary>
    public enum TipoDiaDiferente
    {
        /// <summary>
        /// Explicit codes; default(TipoDiaDiferente) is 0, which is not a member.
        /// </summary>
        Feriado = 2355,
        Recesso = 2356
    }
}
