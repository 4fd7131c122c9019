/*
 * Carries the status-obra report request, whose whole record becomes the template data, and the
 * result as the generated bytes plus the path of the generated document.
 */
namespace Enterprise.UseCases.StatusObra;
public record GerarRelatorioStatusObraInput
{
    public string? NomeUsuario { get; set; }
    public string? Empresa { get; set; }
    public string? Filial { get; set; }
    public int IdStatusObra { get; set; }
    public string? DataAtual { get; set; }
    public string? Nome { get; set; }
    public string? Ativo { get; set; }
}


public record GerarRelatorioStatusObraOutput
{
    public string? EnderecoArquivoDocGerado { get; set; }
    public byte[]? BytesRelatorio { get; set; }
}
