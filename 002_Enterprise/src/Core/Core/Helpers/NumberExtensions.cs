using System;
using System.Linq;

namespace GalraRo.Core
{
    /// <summary>
    /// Extension shorthands. TruncarLegado delegates to MathHelper; IsIn tests membership across
    /// numeric types.
    /// </summary>
    public static class NumberExtensions
    {
        /// <summary>
        /// Trunca um número obtendo o atualmente usado nos cálculos do sistema, onde é usado um arredondamento primário de 2 caracteres à mais para em seguida executar o truncamento
        /// <para>Trunca um número decimal de acordo com a casa desejada obtendo o atualmente usado nos cálculos do sistema, onde é usado um arredondamento primário de 2 caracteres à mais para em seguida executar o truncamento.</para>
        /// </summary>
        /// <param name="valor">Número para ser truncado</param>
        /// <param name="casasDecimais">
        /// Casa decimai a ser usado
        public static decimal TruncarLegado(this decimal valor, int casasDecimais)
        {
            return MathHelper.TruncarLegado(valor, casasDecimais);
        }

        /// <summary>
        /// Trunca um número obtendo o atualmente usado nos cálculos do sistema, onde é usado um arredondamento primário de 2 caracteres à mais para em seguida executar o truncamento
        /// de acordo com a casa desejada.
        /// <para>Trunca um número duplo de acordo com a casa desejada obtendo o atualmente usado nos cálculos do sistema, onde é usado um arredondamento primário de 2 caracteres à mais para em seguida executar o truncamento.</para>
        /// </summary>
        /// <param name="valor">Valor a ser trabalhado</param>
        /// <param name="casasDecimais">Número de caracteres</param>
        /// <returns>Número ($"Valor truncado")</returns>
        public static double TruncarLegado(this double valor, int casasDecimais)
        {
            return MathHelper.TruncarLegado(valor, casasDecimais);
        }
        /// <summary>
        /// An explicit null array makes Contains throw ArgumentNullException; the IConvertible
        /// overloads return false instead.
        /// </summary>
        public static bool IsIn(this int value, params int[] list)
            => list.Contains(value);

        public static bool IsIn(this byte value, params byte[] list)
            => list.Contains(value);

        /// <summary>
        /// Compares in decimal, so 2, 2m and 2.0 all match 2. Items of other types such as long,
        /// byte or float are ignored even when numerically equal. Null items are skipped.
        /// </summary>
        public static bool IsIn(this int value, params IConvertible[] list)
        {
            if (list == null || !list.Any()) return false;

            var intValue = (decimal)value;

            foreach (var item in list)
            {
                if (item == null) continue;

                switch (Type.GetTypeCode(item.GetType()))
                {
                    case TypeCode.Int32:
                        if (intValue == (decimal)(int)item)
                        {
                            return true;
                        }
                        break;

                    case TypeCode.Decimal:
                        if (intValue == (decimal)item)
                        {
                            return true;
                        }
                        break;

                    case TypeCode.Double:
                        // Convert.ToDecimal keeps 15 significant digits, so 2.0000000000000004
                        // matches 2. NaN, infinity and huge doubles throw OverflowException.
                        if (intValue == Convert.ToDecimal((double)item))
                        {
                            return true;
                        }
                        break;
                }
            }
            return false;
        }

        public static bool IsIn(this decimal value, params decimal[] list)
            => list.Contains(value);

        /// <summary>
        /// Same rules as the int overload, with the value compared as decimal directly.
        /// </summary>
        public static bool IsIn(this decimal value, params IConvertible[] list)
        {
            if (list == null || !list.Any()) return false;

            foreach (var item in list)
            {
                if (item == null) continue;

                switch (Type.GetTypeCode(item.GetType()))
                {
                    case TypeCode.Int32:
                        if (value == (decimal)(int)item)
                        {
                            return true;
                        }
                        break;

                    case TypeCode.Decimal:
                        if (value == (decimal)item)
                        {
                            return true;
                        }
                        break;

                    case TypeCode.Double:
                        if (value == Convert.ToDecimal((double)item))
                        {
                            return true;
                        }
                        break;
                }
            }
            return false;
        }

        /// <summary>
        /// Contains uses double.Equals, under which NaN equals NaN, unlike the == in the
        /// IConvertible overload.
        /// </summary>
        public static bool IsIn(this double value, params double[] list)
            => list.Contains(value);

        /// <summary>
        /// Compares in double. Decimal items are converted to double, so 0.1m matches 0.1, and a
        /// NaN value never matches here.
        /// </summary>
        public static bool IsIn(this double value, params IConvertible[] list)
        {
            if (list == null || !list.Any()) return false;

            foreach (var item in list)
            {
                if (item == null) continue;

                switch (Type.GetTypeCode(item.GetType()))
                {
                    case TypeCode.Int32:
                        if (value == (int)item)
                        {
                            return true;
                        }
                        break;

                    case TypeCode.Decimal:
                        if (value == (double)(decimal)item)
                        {
                            return true;
                        }
                        break;

                    case TypeCode.Double:
                        if (value == (double)item)
                        {
                            return true;
                        }
                        break;
                }
            }
            return false;
        }
    }
}
