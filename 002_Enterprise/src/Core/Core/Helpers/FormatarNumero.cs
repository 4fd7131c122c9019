using System.Globalization;

namespace GalraRo.Core
{
    /// <summary>
    /// Formatação de números para exibição nos relatórios (padrão brasileiro: 1.234,56).
    /// </summary>
    public static class FormatarNumero
    {
        private static readonly CultureInfo _culturaBrasileira = new CultureInfo("pt-BR");

        /// <summary>
        /// Número com separador de milhar e a quantidade de casas decimais informada.
        /// </summary>
        public static string Valor(decimal valor, int casasDecimais) => valor.ToString("N" + casasDecimais, _culturaBrasileira);
    }
}
