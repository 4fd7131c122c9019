using System;

namespace GalraRo.Core
{
    /// <summary>
    /// Extensões para datas.
    /// </summary>
    public static class DateTimeExtensions
    {
        /// <summary>
        /// Indica se a data possui valor, ou seja, não é a data "vazia" (DateTime.MinValue).
        /// </summary>
        public static bool PossuiValor(this DateTime data)
        {
            return data != DateTime.MinValue;
        }

        /// <summary>
        /// Indica se a data possui valor, ou seja, não é nula nem a data "vazia" (DateTime.MinValue).
        /// </summary>
        public static bool PossuiValor(this DateTime? data)
        {
            return data.HasValue && data.Value.PossuiValor();
        }
    }
}
