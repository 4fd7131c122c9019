namespace Enterprise.UseCases.Relatorios
{
    /// <summary>
    /// Parâmetro de saída do caso de uso
    /// </summary>
    public record GerarRelatorioBaseadoEmTemplateOutput
    {
        public string EnderecoArquivoDocGerado { get; set; }
        /// <summary>
        /// Record equality compares this array by reference, not by its bytes.
        /// </summary>
        public byte[] BytesRelatorio { get; set; }
    }
}
