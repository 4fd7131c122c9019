/*
 * Compares arrays by content, so two distinct arrays with equal elements match as one dictionary
 * key. Equals and GetHashCode use the same element comparer, so equal arrays always get equal
 * hashes.
 */
namespace Enterprise.Datasets.Lib
{
    /// <summary>
    /// Compara arrays pelo conteúdo (elemento a elemento), para usar arrays como chave de dicionário (índices de Series).
    /// </summary>
    public class ArrayEqualityComparer<T> : IEqualityComparer<T[]>
    {
        private readonly IEqualityComparer<T> _comparadorElemento = EqualityComparer<T>.Default;

        public bool Equals(T[]? x, T[]? y)
        {
            // The same reference, or both null, counts as equal.
            if (ReferenceEquals(x, y)) return true;
            if (x == null || y == null) return false;
            // Checking length first means {1,2} against {1,2,3} returns false without indexing
            // past the end.
            if (x.Length != y.Length) return false;

            for (int i = 0; i < x.Length; i++)
            {
                if (!_comparadorElemento.Equals(x[i], y[i]))
                    return false;
            }

            return true;
        }

        public int GetHashCode(T[] obj)
        {
            if (obj == null) return 0;

            // Elements are added in order, so {1,2} and {2,1} are different keys.
            var hash = new HashCode();
            foreach (var item in obj)
                hash.Add(item, _comparadorElemento);

            return hash.ToHashCode();
        }
    }
}
