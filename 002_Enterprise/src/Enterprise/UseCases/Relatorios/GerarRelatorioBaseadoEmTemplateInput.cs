using GalraRo.OpenXml;

namespace Enterprise.UseCases.Relatorios
{
    /// <summary>
    /// Parâmetro de entrada do caso de uso
    /// </summary>
    public record GerarRelatorioBaseadoEmTemplateInput
    {
        public string NomeTemplate { get; set; }
        /// <summary>
        /// Record equality checks Dados through ReportData's own Equals method.
        /// </summary>
        public ReportData Dados { get; set; }
        public string PrefixoArquivoSaida { get; set; }
    }
}
