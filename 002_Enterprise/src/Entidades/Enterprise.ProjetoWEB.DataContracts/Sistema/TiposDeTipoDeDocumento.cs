namespace Enterprise
{
    /// <summary>
    /// Estes são os itens que são users como dominios e não correlacionados com o que vier a ser definido ex: (contas a pagar,contas a receber e etc)
    /// </summary>
    public enum TiposDeTipoDeDocumento
    {
        TipoDeDocumentoDeOrigem = 2329,
        TipoDeEncargo = 2330,
        TipoDePagamentoRecebimento = 2331,//olhar a tabela TipoDePagRecCategoria caso necessite mudar algum registro
        TipoDeDesconto = 2337,
        TipoDeCompromisso = 10307,
        TipoDeTarifa = 37619,
        /// <summary>
        /// TipoDeNotaDeCredito is declared last but has the lowest code, 8023, which it shares with
        /// TipoDeDocumentoPagamentoRecebimento.CreditoDevolucao.
        /// </summary>
        TipoDeNotaDeCredito = 8023
    }
}
