/*
 * Sends ZPL or text DANFE content to a printer as raw bytes through an IImpressoraRaw, which is
 * the Winspool one unless another is passed in. Input is checked first: the PDF type, empty
 * content and a blank printer name fail without sending anything, and copies below 1 become 1.
 * Each copy goes out as a separate job named after the content type.
 */
using Enterprise.UseCases;
using Enterprise.UseCases.MonitorImpressaoDanfe;
using DradeLia.Wpf.Infra;

namespace DradeLia.Wpf.Impressao;

public sealed class ImpressorRawDeDanfe : IImpressorRawDeDanfe
{
    private readonly IImpressoraRaw _impressora;
    private readonly ILogDoMonitor _log;

    public ImpressorRawDeDanfe(IImpressoraRaw? impressora = null, ILogDoMonitor? log = null)
    {
        _log = log ?? LogNulo.Instancia;
        _impressora = impressora ?? new ImpressoraRawWinspool(_log);
    }

    public ResultadoDaImpressao ImprimirRaw(byte[] conteudo, string impressora, int vias, TipoSaidaDanfe tipo)
    {
        if (tipo == TipoSaidaDanfe.Pdf)
            return ResultadoDaImpressao.Falha("O envio RAW não imprime PDF.");
        if (conteudo is null || conteudo.Length == 0)
            return ResultadoDaImpressao.Falha("Conteúdo RAW vazio.");
        if (string.IsNullOrWhiteSpace(impressora))
            return ResultadoDaImpressao.Falha("Impressora não informada.");
        if (vias < 1) vias = 1;

        var nomeDoDocumento = tipo == TipoSaidaDanfe.Zpl ? "DANFE Simplificado (ZPL)" : "DANFE (texto)";

        for (var via = 1; via <= vias; via++)
        {
            ResultadoDaImpressao resultado;
            try
            {
                resultado = _impressora.Enviar(conteudo, impressora, nomeDoDocumento);
            }
            catch (Exception ex)
            {
                // An exception from the sender becomes an ordinary failure, so the check below
                // handles both cases the same way.
                resultado = ResultadoDaImpressao.Falha(TextosDaImpressao.FalhaAoEnviar(ex.Message));
            }

            // The first failing copy stops the loop, and earlier copies have already been sent.
            // The message is prefixed with the copy number and printer, e.g. "Via 2/3 para 'X':
            // …", and the unavailable-printer flag is passed on.
            if (!resultado.Sucesso)
                return new ResultadoDaImpressao(false, $"Via {via}/{vias} para '{impressora}': {resultado.Mensagem}",
                    resultado.ImpressoraIndisponivel);

            _log.Info($"Via {via}/{vias} ({tipo}) enviada RAW para '{impressora}' ({conteudo.Length} bytes).");
        }

        return ResultadoDaImpressao.Ok();
    }
}
