namespace DradeLia.Wpf.Servicos;

/// <summary>Parâmetros da consulta da fila: filiais e dígitos do NumOrd.</summary>
public sealed record ConsultaDaFila(IReadOnlyList<string> Filiais, IReadOnlyList<int> DigitosNumOrd);

/// <summary>
/// Uma linha da fila, já com as descrições para a tela.
/// </summary>
public sealed record ItemDaFila(
    string Filial, long NumOrd, string Formato, string ImpressoraDestino, string Origem,
    string NumNota, string Serie,
    string DescricaoFormato, string DescricaoOrigem);

/// <summary>
/// Dados do pedido para o preparo, com as impressoras padrão da configuração.
/// </summary>
public sealed record PedidoDePreparo(
    long NumOrd, string Formato, string Origem,
    string ImpressoraDestino, string ImpressoraPadrao, int NumeroDeVias,
    string Filial = "", string ImpressoraPadraoPaisagem = "");
