namespace Enterprise.Datasets.Lib
{
    /// <summary>
    /// Filtro diferente usado na DataSet
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class FiltroDiferente<T> : Filtro<T>
    {
        /// <summary>
        /// Construtor da classe FiltroDiferente
        /// </summary>
        /// <param name="valor">Valor do filtro deve usar.</param>
        public FiltroDiferente(T valor) : base(CondicaoFiltro.DIFERENTE, valor) { }
    }
}
