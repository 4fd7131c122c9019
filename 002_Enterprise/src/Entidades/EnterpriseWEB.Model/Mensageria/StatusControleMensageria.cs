namespace Enterprise
{
    /// <summary>
    /// FalhaAoProcessar has no explicit number and takes 3 from its position after FalhaAoRegistrar
    /// = 2.
    /// </summary>
    public enum StatusControleMensageria
    {
        /// <summary>
        /// Quando a mensagem ainda está na fila
        /// </summary>
        NaFila = 0,
        /// <summary>
        /// Quando a mensagem foi processada e salva no banco com sucesso
        /// </summary>
        Enviado = 1,
        /// <summary>
        /// Quando ocorrer um erro ao registrar a mensagem a ser processada
        /// </summary>
        FalhaAoRegistrar = 2,
        /// <summary>
        /// Quando ocorrer falha ao salvar dados apos processamento (alteração TConfirmacaoAlmoxarifado no caso do WMS)
        /// </summary>
        FalhaAoProcessar
    }
}
