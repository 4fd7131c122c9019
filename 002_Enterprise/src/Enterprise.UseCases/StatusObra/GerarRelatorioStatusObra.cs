/*
 * Builds a status report document by filling the template template_status_obra.docx through
 * GerarRelatorioBaseadoEmTemplate, passing the whole input object as the report data. The output
 * file name prefix carries the status Id, so Id 12 gives the prefix "status_obra-12". The generic
 * generation result is then converted into this use case's output with the report bytes and the
 * generated file path. No database or transaction is involved, and any exception becomes an error
 * result.
 */
using Enterprise.UseCases.Relatorios;
using Enterprise.Utils;
using GalraRo.OpenXml;

namespace Enterprise.UseCases.StatusObra
{
    public class GerarRelatorioStatusObra
    {
        public ResultadoOperacao<GerarRelatorioStatusObraOutput> Executar(GerarRelatorioStatusObraInput input)
        {
            try
            {
                var geracaoResultado = new GerarRelatorioBaseadoEmTemplate()
                    .Executar(new GerarRelatorioBaseadoEmTemplateInput
                    {
                        NomeTemplate = "template_status_obra.docx",
                        PrefixoArquivoSaida = $"status_obra-{input.IdStatusObra}",
                        Dados = new GalraRo.OpenXml.ReportData
                        {
                            Data = input
                        }
                    });

                // The lambda copies BytesRelatorio and EnderecoArquivoDocGerado from the generic
                // result into a GerarRelatorioStatusObraOutput marked SUCESSO.
                var resultadoGeracaoRelatorio = geracaoResultado
                    .PipeResultado(resultadoGeracaoRelatorio => new ResultadoOperacao<GerarRelatorioStatusObraOutput>
                    {
                        Erro = null,
                        Status = StatusOperacao.SUCESSO,
                        Resultado = new GerarRelatorioStatusObraOutput
                        {
                            BytesRelatorio = resultadoGeracaoRelatorio.Resultado!.BytesRelatorio,
                            EnderecoArquivoDocGerado = resultadoGeracaoRelatorio.Resultado!.EnderecoArquivoDocGerado!
                        }
                    });

                return resultadoGeracaoRelatorio;
            }
            catch (Exception e)
            {
                return ObterResultadoOperacaoParaExcecao<GerarRelatorioStatusObraOutput>.Obter(e);
            }
        }
    }
}
