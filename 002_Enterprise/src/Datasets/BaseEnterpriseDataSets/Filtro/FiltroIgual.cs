namespace Enterprise.Datasets.Lib
{
    /// <summary>
    /// Filtro igual usado na DataSet
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class FiltroIgual<T> : Filtro<T>
    {
        /// <summary>
        /// Construtor da classe FiltroIgual
        /// </summary>
        /// <param name="valor">Valor do filtro deve usar.</param>
        public FiltroIgual(T valor) : base(CondicaoFiltro.IGUAL, valor) { }
    }
}
