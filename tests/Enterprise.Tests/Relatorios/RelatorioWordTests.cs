using DocumentFormat.OpenXml.Packaging;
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
        Directory.CreateDirectory("/temp");

        var resultado = new GerarRelatorioTipoImovel().Executar(new GerarRelatorioTipoImovelInput { IdTipoImovel = 7, Nome = "CASA TÉRREA", Fase = "ACABAMENTO" });

        Assert.Equal(StatusOperacao.SUCESSO, resultado.Status);
        Assert.StartsWith("/temp/tipo_imovel-7-", resultado.Resultado.EnderecoArquivoDocGerado);
        Assert.Equal(resultado.Resultado.BytesRelatorio, File.ReadAllBytes(resultado.Resultado.EnderecoArquivoDocGerado));
        using var gerado = WordprocessingDocument.Open(new MemoryStream(resultado.Resultado.BytesRelatorio), false);
        string texto = gerado.MainDocumentPart!.Document.Body!.InnerText;
        Assert.Contains("CASA TÉRREA", texto);
        Assert.Contains("ACABAMENTO", texto);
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
}
