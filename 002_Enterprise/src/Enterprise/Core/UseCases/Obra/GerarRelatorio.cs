/*
 * Produces the obra report by filling "template_obra.docx" with the request object, then returns
 * the document bytes and the generated file's address. Any exception becomes an error result
 * instead of propagating.
 */
using Enterprise.UseCases.Relatorios;
using Enterprise.Utils;
using System;

namespace Enterprise.UseCases.Obra
{
    public class GerarRelatorio
    {
        public ResultadoOperacao<GerarRelatorioOutput> Executar(GerarRelatorioInput input)
        {
            try
            {
                // The output file name starts with obra- and the id, e.g. obra-42 for IdObra 42.
                var resultadoGeracaoRelatorio = new GerarRelatorioBaseadoEmTemplate().Executar(new GerarRelatorioBaseadoEmTemplateInput
                {
                    NomeTemplate = "template_obra.docx",
                    PrefixoArquivoSaida = $"obra-{input.IdObra}",
                    Dados = new GalraRo.OpenXml.ReportData()
                    {
                        Data = input
                    }
                });

                // PipeResultado gets a mapping that copies the bytes and address into this use
                // case's output type.
                return resultadoGeracaoRelatorio.PipeResultado(resultadoGeracaoRelatorio => new ResultadoOperacao<GerarRelatorioOutput>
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
            catch (Exception exception)
            {
                return ObterResultadoOperacaoParaExcecao<GerarRelatorioOutput>.Obter(exception);
            }
        }
    }
}
