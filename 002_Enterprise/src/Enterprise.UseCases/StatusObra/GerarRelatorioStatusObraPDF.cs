/*
 * Produces a status-obra report by handing the input record to the shared template-based PDF
 * generator with a fixed docx template. It then copies the generated bytes and file path into this
 * use case's own output type. A thrown exception becomes an error result.
 */
using Enterprise.Models;
using Enterprise.UseCases.StatusObra;
using Enterprise.UseCases.Relatorios;
using Enterprise.Utils;
using GalraRo.OpenXml;

namespace Enterprise.UseCases.StatusObra;
public class GerarRelatorioStatusObraPDF
{
    public ResultadoOperacao<GerarRelatorioStatusObraOutput> Executar(GerarRelatorioStatusObraInput input)
    {
        try
        {
            // The output prefix embeds IdStatusObra, so files for different obras get distinct
            // names, and the input record itself is passed as the template data.
            ResultadoOperacao<GerarRelatorioBaseadoEmTemplateOutput> resultadoReportTemplate = new GerarRelatorioBaseadoEmTemplatePDF().Executar(new GerarRelatorioBaseadoEmTemplateInput
            {
                NomeTemplate = "template_status_obra.docx",
                PrefixoArquivoSaida = $"status_obra-{input.IdStatusObra}",
                Dados = new ReportData
                {
                    Data = input
                }
            });

            return resultadoReportTemplate.PipeResultado(
            (resultadoGeracaoRelatorio) =>
            {
                // The success result wraps the template's bytes and path in a new output object,
                // with Erro set explicitly to null.
                return new ResultadoOperacao<GerarRelatorioStatusObraOutput>
                {
                    Erro = null,
                    Status = StatusOperacao.SUCESSO,
                    Resultado = new GerarRelatorioStatusObraOutput
                    {
                        BytesRelatorio = resultadoGeracaoRelatorio.Resultado.BytesRelatorio,
                        EnderecoArquivoDocGerado = resultadoGeracaoRelatorio.Resultado.EnderecoArquivoDocGerado
                    }
                };
            }
            );
        }
        catch (Exception ex)
        {
            return ObterResultadoOperacaoParaExcecao<GerarRelatorioStatusObraOutput>.Obter(ex);
        }
    }
}
