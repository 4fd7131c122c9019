namespace Enterprise.Utils;

public partial class Constantes
{
    // Tipo da parcela da previsão do fornecedor (PREVFORN.TIPOPAR): 0 = à vista, 1 = entrada, 2 = a prazo,
    // conforme o tipo da parcela da condição de pagamento (Oid.TipoParcela) em CadastrarPedidoDeCompra.
    public static class TipoParcelaPrevisaoFornecedor
    {
        public const int A_VISTA = 0;
    }
}
