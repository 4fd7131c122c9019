using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using GalraRo.OpenXml;

namespace Enterprise.Tests.Relatorios;

/// <summary>
/// Saída Word (GalraRo.OpenXml): preenche um modelo .docx de verdade e relê o documento gerado.
/// </summary>
public class WordDocumentTests
{
    private static string CriarModelo()
    {
        string caminho = Path.Combine(Path.GetTempPath(), $"modelo-{Guid.NewGuid():N}.docx");
        using var doc = WordprocessingDocument.Create(caminho, DocumentFormat.OpenXml.WordprocessingDocumentType.Document);
        var main = doc.AddMainDocumentPart();
        main.Document = new Document(new Body(
            new Paragraph(
                new Run(new Text("Cliente: ") { Space = DocumentFormat.OpenXml.SpaceProcessingModeValues.Preserve }),
                new SdtRun(
                    new SdtProperties(new SdtAlias { Val = "Nome" }, new SdtId { Val = 1 }, new SdtPlaceholder()),
                    new SdtContentRun(new Run(new Text("[nome]"))))),
            new Paragraph(
                new SdtRun(
                    new SdtProperties(new SdtAlias { Val = "Total:N2" }, new SdtId { Val = 2 }, new SdtPlaceholder()),
                    new SdtContentRun(new Run(new Text("[total]")))))));
        main.Document.Save();
        return caminho;
    }

    [Fact]
    public void SaveAsDoc_PreencheOsCamposDoModelo()
    {
        string modelo = CriarModelo();
        string saida = Path.ChangeExtension(modelo, ".saida.docx");

        using (var word = new WordDocument(new { Nome = "MARIA DA SILVA", Total = 1234.5m }, modelo, saida))
        {
            byte[] bytes = word.SaveAsDoc(null);
            Assert.NotEmpty(bytes);
        }

        using var gerado = WordprocessingDocument.Open(saida, false);
        string texto = gerado.MainDocumentPart!.Document.Body!.InnerText;
        Assert.Contains("MARIA DA SILVA", texto);
        Assert.Contains((1234.5m).ToString("N2"), texto);
        Assert.DoesNotContain("[nome]", texto);
    }
}
