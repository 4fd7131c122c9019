using System;

namespace GalraRo.Core
{
    public static class MathHelper
    {
        /// <summary>
        /// Arredonda um número decimal
        /// </summary>
        /// <param name="valor">Número para ser arredondado</param>
        /// <param name="decimais">
        /// Casa decimai a ser usado
        public static decimal Arredondar(decimal valor, int decimais = 2)
        {
            // AwayFromZero makes 2.345m give 2.35 and -2.345m give -2.35, where the default
            // to-even rounding gives 2.34.
            var result = Math.Round(valor, decimais, MidpointRounding.AwayFromZero);
            return result;
        }

        /// <summary>
        /// Arredonda um double
        /// </summary>
        /// <param name="valor">Valor a ser arredondado</param>
        /// <param name="decimais">Casa decimai a ser utilizado</param>
        /// <returns></returns>
        public static double Arredondar(double valor, int decimais = 2)
        {
            // Most decimal fractions are not exact in binary, so a double such as 2.345 may not
            // sit on a true midpoint.
            var result = Math.Round(valor, decimais, MidpointRounding.AwayFromZero);
            return result;
        }

        /// <summary>
        /// Trunca um número decimal de acordo com a casa desejada
        /// <remarks>
        /// Diferente de <seealso cref="Arredondar(decimal, int)"/> onde se precisa que tenha uma arredondamento matemático
        /// <para>Irá arredondar para o maior número</para>
        /// </remarks>
        /// </summary>
        /// <param name="valor">Número para ser truncado</param>
        /// <param name="casaDecimal">
        /// Casa decimai a ser usado
        public static decimal Truncar(decimal valor, int casaDecimal)
        {
            // Goes through double, so digits beyond double precision are lost before truncating.
            return (decimal)Truncar((double)valor, casaDecimal);
        }

        /// <summary>
        /// Trunca um número duplo de acordo com a casa desejada.
        /// <remarks>
        /// Diferente de <seealso cref="Arredondar(double, int)"/> onde se precisa que tenha uma arredondamento matemático
        /// <para>Irá arredondar para o maior número</para>
        /// </remarks>
        /// </summary>
        /// <param name="valor">Valor a ser trabalhado</param>
        /// <param name="casaDecimal">Número de caracteres</param>
        /// <returns>Número ($"Valor truncado")</returns>
        public static double Truncar(double valor, int casaDecimal)
        {
            var pow = Math.Pow(10, casaDecimal);
            // Rounding at casaDecimal+2 places cancels binary error first: 0.29 * 100 is
            // 28.999999999999996, which becomes 29 and then 0.29; truncating directly would give
            // 0.28. It also lifts 1.2399999 to 1.24.
            double multiplyAndRound = Math.Round(pow * valor, casaDecimal + 2);
            // Truncate cuts toward zero, so -1.239 with 2 places gives -1.23.
            return Math.Truncate(multiplyAndRound) / pow;
        }

        /// <summary>
        /// Trunca um número obtendo o atualmente usado nos cálculos do sistema, onde é usado um arredondamento primário de 2 caracteres à mais para em seguida executar o truncamento
        /// <para>Trunca um número decimal de acordo com a casa desejada obtendo o atualmente usado nos cálculos do sistema, onde é usado um arredondamento primário de 2 caracteres à mais para em seguida executar o truncamento.</para>
        /// </summary>
        /// <param name="valor">Número para ser truncado</param>
        /// <param name="casasDecimais">
        /// Casa decimai a ser usado
        public static decimal TruncarLegado(decimal valor, int casasDecimais)
        {            
            // decimal.Round defaults to to-even at casasDecimais+2 places. Then ToZero cuts to
            // casasDecimais: 1.23996m gives 1.2400 and then 1.24, while 1.2349m gives 1.23.
            var value1 = decimal.Round(valor, casasDecimais+2);
            // The int cast holds 10^casasDecimais only up to 9 places.
            var valueX = (int)Math.Pow(10, casasDecimais);
            var result = decimal.Round(((value1 * valueX) / valueX), casasDecimais, MidpointRounding.ToZero);
            return result;
        }

        /// <summary>
        /// Trunca um número obtendo o atualmente usado nos cálculos do sistema, onde é usado um arredondamento primário de 2 caracteres à mais para em seguida executar o truncamento
        /// de acordo com a casa desejada.
        /// <para>Trunca um número duplo de acordo com a casa desejada obtendo o atualmente usado nos cálculos do sistema, onde é usado um arredondamento primário de 2 caracteres à mais para em seguida executar o truncamento.</para>
        /// </summary>
        /// <param name="valor">Valor a ser trabalhado</param>
        /// <param name="casasDecimais">Número de caracteres</param>
        /// <returns>Número ($"Valor truncado")</returns>
        public static double TruncarLegado(double valor, int casasDecimais)
        {
            // Math.Round accepts at most 15 digits, so casasDecimais+2 must stay at or below 15.
            var value1 = Math.Round(valor, casasDecimais + 2);
            var valueX = (int)Math.Pow(10, casasDecimais);
            var result = Math.Round(((value1 * valueX) / valueX), casasDecimais, MidpointRounding.ToZero);
            return result;
        }
    }
}
