using System.Globalization;

namespace Enterprise.Utils
{
    /// <summary>
    /// Formata um valor monetário para exibição nos relatórios (padrão brasileiro: 1.234,56),
    /// com o número de casas decimais pedido. Valor nulo vira texto vazio.
    /// Uso: FormatarMonetario._(valor, 2) ou ((decimal?)valor)._(2).
    /// </summary>
    public static class FormatarMonetario
    {
        private static readonly CultureInfo CulturaBrasil = new CultureInfo("pt-BR");

        public static string _(this decimal? valor, int casasDecimais)
        {
            if (!valor.HasValue)
            {
                return string.Empty;
            }

            return decimal.Round(valor.Value, casasDecimais, MidpointRounding.AwayFromZero)
                .ToString("N" + casasDecimais, CulturaBrasil);
        }
    }
}
