using System.Collections;

namespace GalraRo.Core
{
    /// <summary>
    /// Extensões para coleções.
    /// </summary>
    public static class CollectionExtensions
    {
        /// <summary>
        /// Indica se a coleção não é nula e possui ao menos um item.
        /// </summary>
        public static bool HasItems(this IEnumerable items)
        {
            if (items == null)
                return false;

            var enumerator = items.GetEnumerator();
            try
            {
                return enumerator.MoveNext();
            }
            finally
            {
                (enumerator as System.IDisposable)?.Dispose();
            }
        }
    }
}
