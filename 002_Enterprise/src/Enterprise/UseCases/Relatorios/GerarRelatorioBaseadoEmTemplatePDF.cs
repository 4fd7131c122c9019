/*
 * Renders a Word template with a ReportData payload, converts the document to PDF through
 * ConverteDocToPdfApi, saves the PDF under /temp and returns its path and bytes. The validation
 * rules and the error handling are the same as in the .doc variant. The output's
 * EnderecoArquivoDocGerado holds the .pdf path.
 */
using System;
using System.IO;
using Enterprise.UseCases.Erros;
using Enterprise.Validacoes;
using GalraRo.OpenXml;
using Enterprise.Utils;

namespace Enterprise.UseCases.Relatorios
{
    /// <summary>
    /// Caso de uso para realizar o comportamento esperado
    /// </summary>
    public class GerarRelatorioBaseadoEmTemplatePDF
    {
        /// <summary>
        /// Método principal de execução do caso de uso
        /// </summary>
        /// <param name="input">Parâmetros esperados no input</param>
        public ResultadoOperacao<GerarRelatorioBaseadoEmTemplateOutput> Executar(GerarRelatorioBaseadoEmTemplateInput input)
        {
            try
            {
                var resultadoValidacoes = _ExecutarValidacoes(input);
                // The pipeline's message is placed into the E000A text through the %mensagem
                // placeholder.
                if (resultadoValidacoes.DadosValidos == false)
                    return new ResultadoOperacao<GerarRelatorioBaseadoEmTemplateOutput>
                    {
                        Status = StatusOperacao.ERRO,
                        Resultado = null,
                        Erro = new ErroSistema
                        {
                            CodigoErro = "E000A",
                            Mensagem = new ObterMensagemErro().Executar("E000A", new System.Collections.Generic.Dictionary<string, string> { { "%mensagem", resultadoValidacoes.Mensagem } })
                        }
                    };


                return _ContinuarAposValidacoes(input);
            }
            catch (Exception ex)
            {
                // Exceptions from rendering, conversion or writing are caught here and returned as
                // a result.
                return ObterResultadoOperacaoParaExcecao<GerarRelatorioBaseadoEmTemplateOutput>.Obter(ex);
            }
        }

        /// <summary>
        /// Método para realizar as validações
        /// </summary>
        /// <param name="input">Parâmetros esperados no input</param>
        public ResultadoValidacao<GerarRelatorioBaseadoEmTemplateInput> _ExecutarValidacoes(GerarRelatorioBaseadoEmTemplateInput input) =>
            new PipelineValidacoes<GerarRelatorioBaseadoEmTemplateInput>(input)
            .Adicionar(_ => _CaminhoDentroDaPasta("/templates-relatorios-volume", _ObterCaminhoAbsolutoParaTemplate(input.NomeTemplate)) && File.Exists(_ObterCaminhoAbsolutoParaTemplate(input.NomeTemplate)), $"Template {_ObterCaminhoAbsolutoParaTemplate(input.NomeTemplate)} não encontrado")
            .Adicionar(_ => !string.IsNullOrEmpty(input.PrefixoArquivoSaida), "Necessário informar algum prefixo para o arquivo de saída")
            .Adicionar(_ => string.IsNullOrEmpty(input.PrefixoArquivoSaida) || _CaminhoDentroDaPasta("/temp", $"/temp/{input.PrefixoArquivoSaida}-"), "O prefixo do arquivo de saída deve indicar um arquivo dentro da pasta temporária")
            .Executar();

        /// <summary>
        /// Resolves caminho, collapsing .. segments, and checks that it lies under pasta. The
        /// folder gets exactly one trailing separator, so /temp becomes /temp/ and /tempfiles/x is
        /// rejected.
        /// </summary>
        private static bool _CaminhoDentroDaPasta(string pasta, string caminho)
        {
            var pastaCompleta = Path.GetFullPath(pasta).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            // The comparison is ordinal and case-sensitive: a prefix of a/../../x gives
            // /temp/a/../../x-, which resolves to /x- and fails.
            return Path.GetFullPath(caminho).StartsWith(pastaCompleta, StringComparison.Ordinal);
        }

        /// <summary>
        /// Método que contém o restante do caso de uso após concluir todas as validações
        /// </summary>
        /// <param name="input">Parâmetros esperados no input</param>
        public ResultadoOperacao<GerarRelatorioBaseadoEmTemplateOutput> _ContinuarAposValidacoes(GerarRelatorioBaseadoEmTemplateInput input)
        {
            var word = new WordDocument(input.Dados, _ObterCaminhoAbsolutoParaTemplate(input.NomeTemplate), null!);
            var arquivoDocGerado = word.SaveAsDoc(null!);

            // The in-memory .doc bytes are handed to the converter, and only its Resultado bytes
            // are used below.
            var resultadoConversaoPDF = new ConverteDocToPdfApi().ConverterDocToPDF(arquivoDocGerado);

            // The timestamp has second precision, so prefix vendas gives /temp/vendas-<14
            // digits>.pdf, and repeated calls within the same second reuse the name.
            var nomeRelatorioGerado = $"/temp/{input.PrefixoArquivoSaida}-{DateTime.Now.ToString("yyyyMMddHHmmss")}.pdf";
            // File.WriteAllBytes creates or overwrites the file.
            File.WriteAllBytes(nomeRelatorioGerado, resultadoConversaoPDF.Resultado);

            // BytesRelatorio carries the PDF bytes, not the .doc bytes produced above.
            return new ResultadoOperacao<GerarRelatorioBaseadoEmTemplateOutput>
            {
                Status = StatusOperacao.SUCESSO,
                Erro = null,
                Resultado = new GerarRelatorioBaseadoEmTemplateOutput
                {
                    EnderecoArquivoDocGerado = nomeRelatorioGerado,
                    BytesRelatorio = resultadoConversaoPDF.Resultado
                }
            };
        }

        /// <summary>
        /// Used by both validation and rendering, so the path that is checked is the one that is
        /// opened.
        /// </summary>
        public string _ObterCaminhoAbsolutoParaTemplate(string nomeTemplate) => $"/templates-relatorios-volume/{nomeTemplate}";
    }
}
