/*
 * Builds a Word report for one construction phase from the docx template
 * "template_fase_obra.docx". The whole input is passed as the report data. The generator's result
 * is mapped into this use case's output, which holds the report bytes and the path of the
 * generated file. Any exception is converted into a failed result rather than thrown.
 */
using System;
using Enterprise.UseCases.Relatorios;
using Enterprise.Utils;
using GalraRo.OpenXml;

namespace Enterprise.UseCases.FaseObra
{
    public class GerarRelatorioFaseObra
    {
        public ResultadoOperacao<GerarRelatorioFaseObraOutput> Executar(GerarRelatorioFaseObraInput input)
        {
            try
            {

                // The output file prefix carries the phase Id; for example, IdFaseObra = 12 gives
                // "fase_obra-12".
                var resultado = new GerarRelatorioBaseadoEmTemplate()
                        .Executar(new GerarRelatorioBaseadoEmTemplateInput()
                        {
                            NomeTemplate = "template_fase_obra.docx",
                            PrefixoArquivoSaida = $"fase_obra-{input.IdFaseObra}",
                            Dados = new ReportData()
                            {
                                Data = input
                            }
                        });

                return resultado.PipeResultado(resultadoGeracaoRelatorio => new ResultadoOperacao<GerarRelatorioFaseObraOutput>
                {
                    Erro = null,
                    Status = StatusOperacao.SUCESSO,
                    Resultado = new GerarRelatorioFaseObraOutput
                    {
                        BytesRelatorio = resultadoGeracaoRelatorio.Resultado.BytesRelatorio,
                        EnderecoArquivoDocGerado = resultadoGeracaoRelatorio.Resultado.EnderecoArquivoDocGerado
                    }
                });
            }
            catch (Exception ex)
            {
                return ObterResultadoOperacaoParaExcecao<GerarRelatorioFaseObraOutput>.Obter(ex);
            }
        }
    }
}
