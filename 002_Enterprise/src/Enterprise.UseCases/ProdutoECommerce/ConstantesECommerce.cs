namespace Enterprise.Utils;

public partial class Constantes
{
    /// <summary>
    /// Tipos de semente (tabela SEMENTE, coluna TIPO) que numeram os cadastros do e-commerce;
    /// o nome é o da tabela numerada.
    /// </summary>
    public static class Semente
    {
        public const string PRODUTO_ECOMMERCE = "PRODUTO_ECOMMERCE";
        public const string SKU_PRODUTO_ECOMMERCE = "SKU_PRODUTO_ECOMMERCE";
        public const string CARACTERISTICA_ECOMMERCE = "CARACTERISTICA_ECOMMERCE";
    }

    /// <summary>
    /// Modalidades de frete aceitas pela API antiga da VTEX (parâmetro da nova API desligado):
    /// 1 - LEVE, 2 - PESADO, 3 - REFRIGERADO, 4 - QUIMICO.
    /// </summary>
    public static class ModalidadeFreteVTEX_OLD
    {
        public const string LEVE = "1";
        public const string PESADO = "2";
        public const string REFRIGERADO = "3";
        public const string QUIMICO = "4";
    }
}
