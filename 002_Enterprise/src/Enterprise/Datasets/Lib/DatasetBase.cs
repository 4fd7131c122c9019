namespace Enterprise.Datasets.Lib
{
    /// <summary>
    /// Base não genérica de todos os datasets (ver <see cref="Dataset{T}"/>): permite tratar qualquer dataset
    /// de forma uniforme ao gerar o relatório (ex.: GerarRelatorioJasper), serializando dados e parâmetros.
    /// </summary>
    public abstract class Dataset
    {
        /// <summary>
        /// Serializa dataset para JSON
        /// </summary>
        public abstract string ToJson();

        /// <summary>
        /// Serializa dataset para XML
        /// </summary>
        public abstract string ToXml();

        /// <summary>
        /// Obtém o dicionário de parâmetros do relatório (nome do parâmetro -> valor).
        /// </summary>
        public abstract Dictionary<string, string> ObterParametros();
    }
}
