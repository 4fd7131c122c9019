/*
 * Produces the venda acompanhamento obra report through the general template generator. It picks a
 * sintético or an analítico Word template from the requested model and hands the whole input
 * record, including the sales list and totals, to the generator as report data. The generator's
 * bytes and file address are copied into a GerarRelatorioOutput, and exceptions become an
 * operation result rather than being thrown. The PDF class that follows differs only in the
 * generator it uses and the output extension.
 */
using Microsoft.AspNetCore.Mvc;

using Enterprise.UseCases.Relatorios;
using Enterprise.Utils;

namespace Enterprise.UseCases.Obra
{
    public record GerarRelatorioVendaAcompanhamentoObraInput
    {
        public int Modelo { get; set; }

        public string NomeUsuario { get; set; }

        public DateTime DataInicial { get; set; }

        public DateTime DataFinal { get; set; }

        public string DataAtual { get; set; }

        public string Empresa { get; set; }

        public List<BuscarVendaAcompanhamentoObraOutput> VendasAcompanhamentoObra { get; set; }

        public string TotalVendas { get; set; }

        public int QuantidadeObras { get; set; }

        public string ValorMedioPorObra { get; set; }

    }

    public record GerarRelatorioVendaAcompanhamentoObraOutput
    {
        public string Filial { get; set; }

        public string Data { get; set; }

        public int Pedido { get; set; }

        public string Vendedor { get; set; }

        public string Cliente { get; set; }

        public string Obra { get; set; }

        public decimal TotalPedido { get; set; }

        public List<ItemBuscarVendaAcompanhamentoObraOutput> item { get; set; }
    }

    public class GerarRelatorioVendaAcompanhamentoObra
    {
        public ResultadoOperacao<GerarRelatorioOutput> Executar(GerarRelatorioVendaAcompanhamentoObraInput input)
        {
            try
            {
                var procedimentoGeracaoRelatorio = new GerarRelatorioBaseadoEmTemplate();

                var resultadoGeracaoRelatorioPDF = procedimentoGeracaoRelatorio
                    .Executar(new GerarRelatorioBaseadoEmTemplateInput
                    {
                        NomeTemplate = input.Modelo == ConstantesBuscarVEndaAcompanhamentoObra.Modelo.SINTETICO ? "template_venda_acompanhamento_obra-sintetico.docx" 
                                                                                                               : "template_venda_acompanhamento_obra-analitico.docx",
                        PrefixoArquivoSaida = $"venda_acompanhamento_obra-{DateTime.Now.Millisecond}.docx",
                        Dados = new GalraRo.OpenXml.ReportData()
                        {
                            Data = input
                        }
                    });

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
                // Exceptions from reading the input (a null input fails on Modelo first) or from
                // generation are wrapped here, so callers receive a ResultadoOperacao instead of
                // an exception.
                return ObterResultadoOperacaoParaExcecao<GerarRelatorioOutput>
                    .Obter(ex);
            }
        }
    }
}
