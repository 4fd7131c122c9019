/*
 * Result of generating a report: the path of the generated file and its contents as bytes.
 */
using Enterprise.DB;
using Enterprise.Utils;
using GalraRo.OpenXml;

namespace Enterprise.UseCases.TipoImovel
{
    public record GerarRelatorioTipoImovelOutput
    {
        public string EnderecoArquivoDocGerado { get; set; }
        public byte[] BytesRelatorio { get; set; }
    }
}
