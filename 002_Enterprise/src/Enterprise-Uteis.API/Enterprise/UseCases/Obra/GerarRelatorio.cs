/*
 * Builds the report for a single obra by filling the template_obra.docx template with the caller's
 * input and running the PDF template generator over it. The generator's result is copied into a
 * GerarRelatorioOutput holding the report bytes and the generated file's address. Any exception
 * raised along the way is turned into an operation result instead of escaping.
 */
using Enterprise.UseCases.Relatorios;
using Enterprise.Utils;

namespace Enterprise.UseCases.Obra
{
    public record GerarRelatorioOutput
    {
        public string EnderecoArquivoDocGerado { get; set; }

        public byte[] BytesRelatorio { get; set; }
    }

    public class GerarRelatorioPDF
    {
        public ResultadoOperacao<GerarRelatorioOutput> Executar(GerarRelatorioInput input)
        {
            try
            {
                // The output prefix is keyed on the obra id, so IdObra 42 gives "obra-42". A null
                // input throws here when IdObra is read, and the catch below converts that
                // exception.
                var inputGetGerarRelatorioBaseadoEmTemplate = new GerarRelatorioBaseadoEmTemplateInput
                {
                    NomeTemplate = @"template_obra.docx",
                    PrefixoArquivoSaida = $"obra-{input.IdObra}",
                    Dados = new GalraRo.OpenXml.ReportData()
                    {
                       Data = input
                    }
                };
                var procedimentoGeracaoRelatorio = new GerarRelatorioBaseadoEmTemplatePDF();
                var resultadoGeracaoRelatorioPDF = procedimentoGeracaoRelatorio.Executar(inputGetGerarRelatorioBaseadoEmTemplate);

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
