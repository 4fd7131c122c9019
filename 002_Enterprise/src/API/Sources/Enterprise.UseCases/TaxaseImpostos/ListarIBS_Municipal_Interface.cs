/*
 * Filter input and row shape for the municipal IBS rate listing: ListarIBS_Municipal builds its
 * query from the filter fields and fills one IBS_MunicipalOutput for each returned row.
 */
namespace Enterprise.UseCases.TaxaseImpostos
{
    public class ListarIBS_MunicipalInput
    { 
        public string UF { get; set; }
        public int? MunicipioOid { get; set; }
        /// <summary>
        /// A date filter left at its default MinValue is not applied, so each pair may be given
        /// with only one bound.
        /// </summary>
        public System.DateTime DataInicioVigenciaDe { get; set; }
        public System.DateTime DataInicioVigenciaAte { get; set; }
        public System.DateTime DataFimVigenciaDe { get; set; }
        public System.DateTime DataFimVigenciaAte { get; set; }
    }

    public record IBS_MunicipalOutput
    {
        public int ID { get; set; }
        public string UF { get; set; }
        public int MunicipioOid { get; set; }
        public string MunicipioNome { get; set; }
        public decimal PercentualIBS { get; set; }
        public decimal PercentualVariacaoAliqReferencia { get; set; }
        /// <summary>
        /// Never empty for rates stored without dates, because the query substitutes fixed dates
        /// for nulls.
        /// </summary>
        public System.DateTime DataInicioVigencia { get; set; }
        public System.DateTime DataFimVigencia { get; set; }
        public System.DateTime? AtualizadoEm { get; set; }
        public int? AtualizadoPorOid { get; set; }
        public string AtualizadoPorNome { get; set; }
    }
}
