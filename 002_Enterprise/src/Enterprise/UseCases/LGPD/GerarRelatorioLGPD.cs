/*
 * Writes a Word document with the personal data gathered for a CPF into the server's temp folder
 * and returns both its bytes and its path. Executar checks the CPF and builds the file name from
 * its digits and the current time. It then adds a title, header lines, the names paragraph and
 * four tables through _Paragrafo and _AdicionarTabela, saves the file and reads it back. Any
 * exception becomes an error result instead of propagating.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using Enterprise.UseCases.LGPD.Contratos;
using Enterprise.Utils;

namespace Enterprise.UseCases.LGPD
{
    /// <summary>
    /// Gera o relatório (documento Word) com os dados pessoais encontrados para um CPF,
    /// para entrega ao titular dos dados. O arquivo fica na pasta temporária do servidor.
    /// </summary>
    public class GerarRelatorioLGPD
    {
        public ResultadoOperacao<GerarRelatorioLGPDOutput> Executar(GerarRelatorioLGPDInput input)
        {
            try
            {
                // A missing input or blank CPF returns a validation error before any file is
                // created.
                if (input == null || string.IsNullOrWhiteSpace(input.Cpf))
                    return ResultadoOperacao<GerarRelatorioLGPDOutput>.ErroValidacao("CPF não informado para o relatório LGPD.");

                // Only digits are kept, so the CPF's mask characters stay out of the file name;
                // for example, "123.456.789-00" gives "12345678900".
                var cpfArquivo = new string(input.Cpf.Where(char.IsDigit).ToArray());
                // The local time stamp goes down to the second, and the file goes in the temp
                // folder returned by Path.GetTempPath.
                var caminho = Path.Combine(Path.GetTempPath(), $"RelatorioLGPD_{cpfArquivo}_{DateTime.Now:yyyyMMddHHmmss}.docx");

                // The using block disposes the package, which writes it to disk before
                // File.ReadAllBytes reads it below.
                using (var documento = WordprocessingDocument.Create(caminho, WordprocessingDocumentType.Document))
                {
                    var principal = documento.AddMainDocumentPart();
                    var corpo = new Body();

                    // FontSize is given in half-points, so 28 is a 14 pt title.
                    corpo.Append(_Paragrafo("Relatório de Dados Pessoais - LGPD (Lei nº 13.709/2018)", negrito: true, tamanho: 28));
                    corpo.Append(_Paragrafo($"Empresa: {input.Empresa}"));
                    corpo.Append(_Paragrafo($"Filial: {input.Filial}"));
                    corpo.Append(_Paragrafo($"CPF do titular: {input.Cpf}"));
                    corpo.Append(_Paragrafo($"Emitido por: {input.NomeUsuario} em {input.DataAtual}"));

                    corpo.Append(_Paragrafo("Nomes", negrito: true));
                    corpo.Append(_Paragrafo(string.IsNullOrWhiteSpace(input.Nomes) ? "Nenhum registro." : input.Nomes));

                    // A null list is replaced by an empty one, so the table helper prints "Nenhum
                    // registro." instead of failing. Each row array follows the column order of
                    // its header.
                    _AdicionarTabela(corpo, "Endereços", new[] { "Endereço", "Bairro", "Cidade", "UF", "CEP" },
                        (input.Enderecos ?? new List<BuscarEnderecosOutput>()).Select(e => new[] { e.Logradouro, e.Bairro, e.Cidade, e.Uf, e.Cep }));

                    _AdicionarTabela(corpo, "Dados de comunicação", new[] { "Tipo", "Valor" },
                        (input.DadosComunicacao ?? new List<BuscarDadosComunicacao.BuscarDadosComunicacaoOutput>()).Select(d => new[] { d.Tipo, d.Valor }));

                    _AdicionarTabela(corpo, "Outros dados", new[] { "Tipo", "Valor" },
                        (input.OutrosDados ?? new List<BuscarOutrosDadosOutput>()).Select(d => new[] { d.Tipo, d.Valor }));

                    _AdicionarTabela(corpo, "Base legal para a guarda dos dados (documentos fiscais)", new[] { "Filial", "Nota", "Série", "Emissão", "Valor" },
                        (input.BaseLegal ?? new List<BuscarBaseLegalOutput>()).Select(b => new[] { b.Filial, b.Nota, b.Serie, b.DataEmissao, b.Valor }));

                    principal.Document = new Document(corpo);
                    principal.Document.Save();
                }

                return ResultadoOperacao<GerarRelatorioLGPDOutput>.Sucesso(new GerarRelatorioLGPDOutput
                {
                    BytesRelatorio = File.ReadAllBytes(caminho),
                    EnderecoArquivoDocGerado = caminho
                });
            }
            catch (Exception ex)
            {
                return ObterResultadoOperacaoParaExcecao<GerarRelatorioLGPDOutput>.Obter(ex);
            }
        }

        /// <summary>
        /// Bold and size are optional run properties. Null text becomes empty, and Preserve keeps
        /// leading and trailing spaces.
        /// </summary>
        private static Paragraph _Paragrafo(string texto, bool negrito = false, int? tamanho = null)
        {
            var propriedades = new RunProperties();
            if (negrito)
                propriedades.Append(new Bold());
            if (tamanho.HasValue)
                propriedades.Append(new FontSize { Val = tamanho.Value.ToString() });

            return new Paragraph(new Run(propriedades, new Text(texto ?? string.Empty) { Space = SpaceProcessingModeValues.Preserve }));
        }

        private static void _AdicionarTabela(Body corpo, string titulo, string[] colunas, IEnumerable<string[]> linhas)
        {
            corpo.Append(_Paragrafo(titulo, negrito: true));

            // The rows are read once, so the empty check and the row loop see the same rows.
            var lista = linhas.ToList();
            if (lista.Count == 0)
            {
                corpo.Append(_Paragrafo("Nenhum registro."));
                return;
            }

            // Border Size is in eighths of a point, so 4 is a half-point single line on every
            // outer and inner edge.
            var bordas = new TableBorders(
                new TopBorder { Val = BorderValues.Single, Size = 4 },
                new BottomBorder { Val = BorderValues.Single, Size = 4 },
                new LeftBorder { Val = BorderValues.Single, Size = 4 },
                new RightBorder { Val = BorderValues.Single, Size = 4 },
                new InsideHorizontalBorder { Val = BorderValues.Single, Size = 4 },
                new InsideVerticalBorder { Val = BorderValues.Single, Size = 4 });

            var tabela = new Table(new TableProperties(bordas));
            // The header row comes first in bold, then one plain row per item. Rows are not padded
            // to the header's column count.
            tabela.Append(_Linha(colunas, negrito: true));
            lista.ForEach(l => tabela.Append(_Linha(l, negrito: false)));

            corpo.Append(tabela);
        }

        /// <summary>
        /// Each cell holds one paragraph with the text of one column.
        /// </summary>
        private static TableRow _Linha(IEnumerable<string> celulas, bool negrito)
            => new TableRow(celulas.Select(c => new TableCell(_Paragrafo(c, negrito))));
    }
}
