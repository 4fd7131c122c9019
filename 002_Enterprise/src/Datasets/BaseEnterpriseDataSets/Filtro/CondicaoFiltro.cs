namespace Enterprise.Datasets.Lib
{
    /// <summary>
    /// Condições de filtro
    /// </summary>
    public class CondicaoFiltro
    {
        /// <summary>
        /// Construtor da classe
        /// </summary>
        public CondicaoFiltro()
        {
        }

        /// <summary>
        /// Indica igual
        /// </summary>
        public static string IGUAL = "=";

        /// <summary>
        /// Indica diferente
        /// </summary>
        public static string DIFERENTE = "<>";

        /// <summary>
        /// Indica maior que
        /// </summary>
        public static string MAIOR = ">";

        /// <summary>
        /// Indica maior ou igual
        /// </summary>
        public static string MAIOR_IGUAL = ">=";

        /// <summary>
        /// Indica menor que
        /// </summary>
        public static string MENOR = "<";

        /// <summary>
        /// Indica menor ou igual
        /// </summary>
        public static string MENOR_IGUAL = "<=";

        /// <summary>
        /// Indica um valor da lista
        /// </summary>
        public static string IN = "in";

        /// <summary>
        /// Indica um valor que não está na lista
        /// </summary>
        public static string NOT_IN = "not in";

    }
}
