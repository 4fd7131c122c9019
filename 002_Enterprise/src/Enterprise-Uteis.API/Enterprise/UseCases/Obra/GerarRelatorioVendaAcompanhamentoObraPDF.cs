/*
 * Produces the venda acompanhamento obra report as a PDF by running the PDF template generator
 * over the sintético or analítico Word template chosen from Modelo. The input record is passed
 * whole as the report data. The generator's bytes and file address are copied into a
 * GerarRelatorioOutput, and exceptions become an operation result instead of being thrown.
 */
using Microsoft.AspNetCore.Mvc;

using Enterprise.UseCases.Relatorios;
using Enterprise.Utils;


namespace Enterprise.UseCases.Obra
{
    public class GerarRelatorioVendaAcompanhamentoObraPDF
    {
        public ResultadoOperacao<GerarRelatorioOutput> Executar(GerarRelatorioVendaAcompanhamentoObraInput input)
        {
            try
            {
                var procedimentoGeracaoRelatorio = new GerarRelatorioBaseadoEmTemplatePDF();

                var resultadoGeracaoRelatorioPDF = procedimentoGeracaoRelatorio
                    .Executar(new GerarRelatorioBaseadoEmTemplateInput
                    {
                        NomeTemplate = input.Modelo == ConstantesBuscarVEndaAcompanhamentoObra.Modelo.SINTETICO ? "template_venda_acompanhamento_obra-sintetico.docx"
                                                                                                               : "template_venda_acompanhamento_obra-analitico.docx",
                        PrefixoArquivoSaida = $"venda_acompanhamento_obra-{DateTime.Now.Millisecond}.pdf",
                        Dados = new GalraRo.OpenXml.ReportData()
                        {
                            Data = input
                        }
                    });

                // The lambda builds a new success result from the generator's payload rather than
                // returning the generator's own result object.
                return resultadoGeracaoRelatorioPDF
                    .PipeResultado(resultadoGeracaoRelatorio => new ResultadoOperacao<GerarRelatorioOutput>()
                    {
                        Erro = null,
                        Status = StatusOperacao.SUCESSO,
                        Resultado = new GerarRelatorioOutput
                        {
                            BytesRelatorio = resultadoGeracaoRelatorio.Resultado.BytesRelatorio,
                            EnderecoArquivoDocGerado = resultadoGeracaoRelatorio.Resultado.EnderecoArquivoDocGerado
                        }
                    });

            }
            catch (Exception ex)
            {
                return ObterResultadoOperacaoParaExcecao<GerarRelatorioOutput>
                    .Obter(ex);
            }
        }
    }
}
