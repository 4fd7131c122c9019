/*
 * Option filters: ExcluirNotaDeServico and ConsiderarValorDeSt take effect with "S", and
 * Vendedores restricts vendor codes.
 */
using Enterprise.DB;
using Enterprise.Datasets.Lib;

namespace Enterprise.Datasets.Venda.ResumoDeSaida;

public partial class ResumoDeSaidaDataSet : Dataset<ResumoDeSaidaDataSet>
    {
        public Filtro<string> ExcluirNotaDeServico { get; set; }
        public Filtro<string> ConsiderarValorDeSt { get; set; }
        public FiltroIn<string[]> Vendedores { get; set; }
}
