/*
 * Produces the property-type report through the PDF variant of the template generator. It uses the
 * same template_tipo_imovel.docx template and the same id-based file prefix as the document
 * version. It reuses the same output record, so callers of either variant read the path and bytes
 * alike. Exceptions are converted into a failed ResultadoOperacao.
 */
using System;
using Enterprise.DB;
using Enterprise.Models;
using Enterprise.UseCases.Relatorios;
using Enterprise.Utils;
using GalraRo.OpenXml;

namespace Enterprise.UseCases.TipoImovel
{
    public class GerarRelatorioTipoImovelPDF
    {

        public ResultadoOperacao<GerarRelatorioTipoImovelOutput> Executar(GerarRelatorioTipoImovelInput input)
        {
            try
            {
                // This call differs from the document version only in the generator used; the
                // input is built identically.
                ResultadoOperacao<GerarRelatorioBaseadoEmTemplateOutput> resultadoGeracaoRelatorio =
                    new GerarRelatorioBaseadoEmTemplatePDF()
                    .Executar(new GerarRelatorioBaseadoEmTemplateInput()
                    {
                        NomeTemplate = "template_tipo_imovel.docx",
                        PrefixoArquivoSaida = $"tipo_imovel-{input.IdTipoImovel}",
                        Dados = new ReportData()
                        {
                            Data = input
                        }
                    });

                // The mapping copies the bytes and the file path unchanged into
                // GerarRelatorioTipoImovelOutput.
                return resultadoGeracaoRelatorio.PipeResultado<GerarRelatorioBaseadoEmTemplateOutput, GerarRelatorioTipoImovelOutput>(resultadoGeracaoRelatorio =>
                    new ResultadoOperacao<GerarRelatorioTipoImovelOutput>()
                    {
                        Erro = null,
                        Status = StatusOperacao.SUCESSO,
                        Resultado = new GerarRelatorioTipoImovelOutput()
                        {
                            BytesRelatorio = resultadoGeracaoRelatorio.Resultado.BytesRelatorio,
                            EnderecoArquivoDocGerado = resultadoGeracaoRelatorio.Resultado.EnderecoArquivoDocGerado
                        }
                    });

            }
            catch (Exception e)
            {

                // Any exception from PDF generation or mapping becomes an error result here.
                return ObterResultadoOperacaoParaExcecao<GerarRelatorioTipoImovelOutput>.Obter(e);
            }
        }
    }
}
