/*
 * Holds the filter values for a per-product report: branch, seller, client and order-type lists, a
 * date range, option strings, a commission type, sort order and output format.
 */
using System;
using Enterprise.Datasets.Lib;

namespace Enterprise.Datasets.Comissao.Produto;

public record FiltrosComissaoPorProduto
{
    /// <summary>
    /// Record equality compares these arrays by reference, so two instances holding equal contents
    /// in different arrays are not equal.
    /// </summary>
    public string[] ListaFiliais { get; set; }
    public string[] ListaVendedores { get; set; }
    public DateTime DataInicial { get; set; }
    public DateTime DataFinal { get; set; }
    public int[] ListaClientes { get; set; }
    public string[] ListaTpOs { get; set; }
    public string ConsiderarFreteNoValorDaVenda { get; set; }
    public byte TipoDaComissao { get; set; }
    public string StatusCalculoComissao { get; set; }
    public int OrdemRelatorio { get; set; }
    public string ExibirCancelamentos { get; set; }
    public string ExibirOrigemVenda { get; set; }
    public FormatoSaidaRelatorio FormatoSaidaSelecionado { get; set; }
}
