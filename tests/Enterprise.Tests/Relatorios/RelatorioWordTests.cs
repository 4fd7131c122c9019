using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using Enterprise.UseCases.Relatorios;
using Enterprise.UseCases.TipoImovel;
using GalraRo.OpenXml;

namespace Enterprise.Tests.Relatorios;

/// <summary>
/// Saída Word: o relatório de tipo de imóvel preenche o modelo entregue (002_Enterprise/templates-relatorios, que o build
/// dos testes copia para /templates-relatorios-volume, como o README diz) e grava o documento gerado em /temp,
/// como o TiposImovelController o pede.
/// </summary>
public class RelatorioWordTests
{
    [Fact]
    public void TipoImovel_Relatorio_PreencheOModeloEGravaODocumentoEmTemp()
    {
        // The use case writes the generated file into /temp and does not create the folder.
        Directory.CreateDirectory("/temp");

        var resultado = new GerarRelatorioTipoImovel().Executar(new GerarRelatorioTipoImovelInput { IdTipoImovel = 7, Nome = "CASA TÉRREA", Fase = "ACABAMENTO" });

        Assert.Equal(StatusOperacao.SUCESSO, resultado.Status);
        Assert.StartsWith("/temp/tipo_imovel-7-", resultado.Resultado.EnderecoArquivoDocGerado);
        // The returned bytes must be exactly what was written to disk.
        Assert.Equal(resultado.Resultado.BytesRelatorio, File.ReadAllBytes(resultado.Resultado.EnderecoArquivoDocGerado));
        using var gerado = WordprocessingDocument.Open(new MemoryStream(resultado.Resultado.BytesRelatorio), false);
        string texto = gerado.MainDocumentPart!.Document.Body!.InnerText;
        Assert.Contains("CASA TÉRREA", texto);
        Assert.Contains("ACABAMENTO", texto);
        // "[Nome]" is the template's placeholder text. Its absence shows the field was replaced,
        // not left beside the value.
        Assert.DoesNotContain("[Nome]", texto);
    }

    // O modelo tem de existir dentro da pasta de modelos, e o prefixo da saída tem de ficar em /temp.
    [Theory]
    [InlineData("nao-existe.docx", "relatorio", "não encontrado")]
    [InlineData("../etc/passwd", "relatorio", "não encontrado")]
    [InlineData("template_tipo_imovel.docx", "../fora", "dentro da pasta temporária")]
    public void ModeloOuSaidaForaDasPastas_DevolveErro(string modelo, string prefixo, string mensagem)
    {
        var resultado = new GerarRelatorioBaseadoEmTemplate().Executar(new GerarRelatorioBaseadoEmTemplateInput
        {
            NomeTemplate = modelo, PrefixoArquivoSaida = prefixo, Dados = new ReportData { Data = new { Nome = "X" } }
        });

        Assert.Equal(StatusOperacao.ERRO, resultado.Status);
        Assert.Contains(mensagem, resultado.Erro.Mensagem);
    }

    // Lista (alias "repeat#...") dentro de uma célula de tabela: o último filho da célula não é o SectionProperties,
    // e os itens têm de entrar na célula no lugar do modelo (ListPart).
    [Fact]
    public void ListaNaCelulaDaTabela_RepeteUmParagrafoPorItem()
    {
        // A unique name per run keeps parallel runs from sharing a template. It is deleted once
        // the document has been generated.
        string modelo = Path.Combine(Path.GetTempPath(), $"modelo-lista-{Guid.NewGuid():N}.docx");
        using (var documento = WordprocessingDocument.Create(modelo, DocumentFormat.OpenXml.WordprocessingDocumentType.Document))
        {
            var campoNome = new SdtRun(
                new SdtProperties(new SdtAlias { Val = "Nome" }, new SdtPlaceholder(new DocPartReference { Val = "DefaultPlaceholder" }), new ShowingPlaceholder()),
                new SdtContentRun(new Run(new Text("[Nome]"))));
            var lista = new SdtBlock(
                new SdtProperties(new SdtAlias { Val = "repeat#Itens" }),
                new SdtContentBlock(new Paragraph(campoNome)));
            // The list sits inside a table cell, and the body still ends with SectionProperties.
            // This is the layout where the cell's last child is not the section properties.
            var tabela = new Table(new SdtRow(new SdtContentRow(new TableRow(new TableCell(lista)))));
            documento.AddMainDocumentPart().Document = new Document(new Body(tabela, new SectionProperties()));
        }

        byte[] gerado;
        // Two items with a Nome each. Each must produce one copy of the template paragraph.
        using (var word = new WordDocument(new { Itens = new[] { new { Nome = "PISO" }, new { Nome = "TINTA" } } }, modelo, null))
        {
            gerado = word.SaveAsDoc(null);
        }
        File.Delete(modelo);

        using var saida = WordprocessingDocument.Open(new MemoryStream(gerado), false);
        var celula = saida.MainDocumentPart!.Document.Body!.Descendants<TableCell>().Single();
        // Exactly two paragraphs, in item order. The template paragraph itself must not remain in
        // the cell.
        Assert.Equal(new[] { "PISO", "TINTA" }, celula.Descendants<Paragraph>().Select(p => p.InnerText));
    }
}
