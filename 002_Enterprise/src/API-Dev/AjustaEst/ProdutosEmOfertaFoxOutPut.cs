namespace Enterprise.Fox.UseCases.AjustaEst;

/// <summary>
/// Resultado de ListarProdutosEmOferta com os nomes de campos que o FoxPro lê do JSON.
/// </summary>
public record ProdutosEmOfertaFoxOutPut
{
    public List<ProdutosEmOfertaFoxOutPutItem> Registros { get; set; }
}

public record ProdutosEmOfertaFoxOutPutItem
{
    public int Oid { get; set; }
    public int OidPromocao { get; set; }
    public string NomePromocao { get; set; }
    public string CodigoProduto { get; set; }
    public decimal QuantidadeReservadaArmazenada { get; set; }
    public decimal QuantidadeReservadaApurada { get; set; }
    public decimal QuantidadeVendidaArmazenada { get; set; }
    public decimal QuantidadeVendidaApurada { get; set; }
}
