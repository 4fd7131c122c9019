/*
 * Holds three e-commerce parameter keys as static strings whose values repeat their field names,
 * so callers refer to them by checked member name.
 */
namespace Enterprise.Utils
{
    public partial class Parametros
    {
        public static class ECommerce
        {
            public static string USAR_API_PARA_PRODUTO_E_PRECO = "USAR_API_PARA_PRODUTO_E_PRECO";
            public static string UTILIZA_ECOMMERCE_GALRARO = "UTILIZA_ECOMMERCE_GALRARO";
            public static string COEFICIENTE_CALCULO_PESO_CUBICO_SKU = "COEFICIENTE_CALCULO_PESO_CUBICO_SKU";
        }
    }
}
