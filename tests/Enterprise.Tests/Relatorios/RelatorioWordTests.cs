using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using Enterprise.UseCases.Relatorios;
using Enterprise.UseCases.TipoImovel;
using GalraRo.OpenXml;

namespace Enterprise.Tests.Relatorios;

/// <summary>
/// Saída Word: o relatório de tipo de imóvel preenche o modelo de /templates-relatorios-volume (GalraRo.OpenXml)
/// e grava o documento gerado em /temp, como o TiposImovelController o pede.
/// </summary>
public class RelatorioWordTests
{
    private static void CriarModelo(string caminho)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(caminho)!);
        using var doc = WordprocessingDocument.Create(caminho, DocumentFormat.OpenXml.WordprocessingDocumentType.Document);
        var main = doc.AddMainDocumentPart();
        main.Document = new Document(new Body(
            new Paragraph(
                new Run(new Text("Tipo: ") { Space = DocumentFormat.OpenXml.SpaceProcessingModeValues.Preserve }),
                new SdtRun(
                    new SdtProperties(new SdtAlias { Val = "Data.Nome" }, new SdtId { Val = 1 }, new SdtPlaceholder()),
                    new SdtContentRun(new Run(new Text("[nome]"))))),
            new Paragraph(
                new SdtRun(
                    new SdtProperties(new SdtAlias { Val = "Data.Fase" }, new SdtId { Val = 2 }, new SdtPlaceholder()),
                    new SdtContentRun(new Run(new Text("[fase]")))))));
        main.Document.Save();
    }

    [Fact]
    public void TipoImovel_Relatorio_PreencheOModeloEGravaODocumentoEmTemp()
    {
        CriarModelo("/templates-relatorios-volume/template_tipo_imovel.docx");
        Directory.CreateDirectory("/temp");

        var resultado = new GerarRelatorioTipoImovel().Executar(new GerarRelatorioTipoImovelInput { IdTipoImovel = 7, Nome = "CASA TÉRREA", Fase = "ACABAMENTO" });

        Assert.Equal(StatusOperacao.SUCESSO, resultado.Status);
        Assert.StartsWith("/temp/tipo_imovel-7-", resultado.Resultado.EnderecoArquivoDocGerado);
        Assert.Equal(resultado.Resultado.BytesRelatorio, File.ReadAllBytes(resultado.Resultado.EnderecoArquivoDocGerado));
        using var gerado = WordprocessingDocument.Open(new MemoryStream(resultado.Resultado.BytesRelatorio), false);
        string texto = gerado.MainDocumentPart!.Document.Body!.InnerText;
        Assert.Contains("CASA TÉRREA", texto);
        Assert.Contains("ACABAMENTO", texto);
        Assert.DoesNotContain("[nome]", texto);
    }

    // O modelo tem de existir dentro da pasta de modelos, e o prefixo da saída tem de ficar em /temp.
    [Theory]
    [InlineData("nao-existe.docx", "relatorio", "não encontrado")]
    [InlineData("../etc/passwd", "relatorio", "não encontrado")]
    [InlineData("template_tipo_imovel.docx", "../fora", "dentro da pasta temporária")]
    public void ModeloOuSaidaForaDasPastas_DevolveErro(string modelo, string prefixo, string mensagem)
    {
        CriarModelo("/templates-relatorios-volume/template_tipo_imovel.docx");

        var resultado = new GerarRelatorioBaseadoEmTemplate().Executar(new GerarRelatorioBaseadoEmTemplateInput
        {
            NomeTemplate = modelo, PrefixoArquivoSaida = prefixo, Dados = new ReportData { Data = new { Nome = "X" } }
        });

        Assert.Equal(StatusOperacao.ERRO, resultado.Status);
        Assert.Contains(mensagem, resultado.Erro.Mensagem);
    }
}
