namespace Enterprise
{
    /// <summary>
    /// Codes are declared out of numeric order; each is independent, not a flag.
    /// </summary>
    public enum TipoIntegracaoTpO
    {
        SimplesFaturamento = 30413,
        AtualizaEstoque = 15884,
        IntegraComLivrosFiscais = 16101,
        IntegraComFaturamento = 16100,
        IntegraComContabilidade = 8987,

        /// <summary>
        /// Compoe os códigos cfops do configModulo de geração de operação
        /// </summary>
        CFOP = 15890
    }
}
