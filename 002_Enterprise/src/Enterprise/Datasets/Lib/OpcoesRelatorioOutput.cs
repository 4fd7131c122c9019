namespace Enterprise.Datasets.Lib
{
    /// <summary>
    /// Opção de ordenação de um relatório (montada a partir de um enum do dataset).
    /// </summary>
    public class OrdemRelatorioOutput
    {
        public int Codigo { get; set; }
        public string Descricao { get; set; }
    }

    /// <summary>
    /// Opções possíveis para um filtro de um relatório (ex.: situação, modelo).
    /// </summary>
    public class OpcoesFiltroDatasetOutput
    {
        /// <summary>
        /// Nome do filtro (propriedade do dataset) ao qual as opções se referem.
        /// </summary>
        public string NomeFiltro { get; set; }
        public List<OpcaoFiltroDatasetOutput> Opcoes { get; set; } = new List<OpcaoFiltroDatasetOutput>();
    }

    /// <summary>
    /// Uma opção de filtro (item de enum: id, valor gravado e descrição).
    /// </summary>
    public class OpcaoFiltroDatasetOutput
    {
        public int Id { get; set; }
        public string Codigo { get; set; }
        public string Descricao { get; set; }
    }
}
