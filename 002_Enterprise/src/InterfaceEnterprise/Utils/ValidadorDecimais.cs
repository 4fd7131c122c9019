/*
 * Checks whether a decimal's stored scale is at most casasDecimais, so trailing zeros count: 1.50m
 * passes for 2, and 1.500m fails.
 */
using System;
using System.Text;

namespace Enterprise.Utils
{
    public class ValidadorDecimais
    {
        public static bool _(decimal valor, int casasDecimais = 2)
        {
            return System.BitConverter.GetBytes(Decimal.GetBits(valor)[3])[2] <= casasDecimais;
        }
    }
}
