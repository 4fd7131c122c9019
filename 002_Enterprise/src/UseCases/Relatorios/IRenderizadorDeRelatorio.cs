/*
 * Defines input formats plus a renderer that turns a report GUID into PDF bytes.
 */
namespace Enterprise.UseCases.Relatorios;


public enum FormatoDeEntrada
{
    JSON = 0,
    XML = 1
}

public interface IRenderizadorDeRelatorio
{
    string DiretorioDosModelos { get; }
    string PastaDeTrabalho { get; }
    ResultadoOperacao<byte[]> RenderizarPdf(string guidRelatorio);
}
