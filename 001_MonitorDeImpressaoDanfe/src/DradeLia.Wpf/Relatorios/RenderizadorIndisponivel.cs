using DradeLia.Wpf.Infra;
using Enterprise;
using Enterprise.UseCases.Relatorios;

namespace DradeLia.Wpf.Relatorios;

/// <summary>
/// O renderizador quando o Java ou o jar não vieram com o programa: o DANFE em PDF falha com
/// uma mensagem clara; os DANFEs que saem em ZPL ou texto seguem imprimindo.
/// </summary>
public sealed class RenderizadorIndisponivel : IRenderizadorDeRelatorio
{
    private readonly PastasDoAplicativo _pastas;

    public RenderizadorIndisponivel(PastasDoAplicativo pastas)
    {
        _pastas = pastas;
    }

    public string DiretorioDosModelos => _pastas.ModelosJasper;

    public string PastaDeTrabalho => _pastas.TrabalhoDosRelatorios;

    public ResultadoOperacao<byte[]> RenderizarPdf(string guidRelatorio) =>
        ResultadoOperacao<byte[]>.Falha(new ErroSistema
        {
            CodigoErro = "E0000",
            Mensagem = $"Renderizador de relatórios indisponível: Java ou jar não encontrados em '{_pastas.Embarcados}'.",
        });
}
