/*
 * Values supplied to the property-type report template. All fields are strings except the id,
 * which also names the output file. Dates and flags therefore arrive already formatted as text.
 */
using Enterprise.DB;
using Enterprise.Utils;
using GalraRo.OpenXml;

namespace Enterprise.UseCases.TipoImovel
{
    public record GerarRelatorioTipoImovelInput
    {
        public string NomeUsuario { get; set; }
        public string Empresa { get; set; }
        public string DataAtual { get; set; }
        public string Filial { get; set; }
        public int IdTipoImovel { get; set; }
        public string Nome { get; set; }
        public string Ativo { get; set; }
        public string Fase { get; set; }
    }
}
