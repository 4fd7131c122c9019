namespace Enterprise.Datasets.Lib
{
    /// <summary>
    /// Formato de saída escolhido pelo usuário na central de relatórios (ex.: "PDF", "EXCEL").
    /// </summary>
    public class FormatoSaidaRelatorio
    {
        /// <summary>
        /// Name of the chosen output format, as plain text.
        /// </summary>
        public string Nome { get; set; }
    }
}
