namespace Enterprise.Datasets.Lib
{
    /// <summary>
    /// Filtro maior que usado na DataSet
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class FiltroMaiorQue<T> : Filtro<T>
    {
        /// <summary>
        /// Construtor da classe Filtro Maior Que
        /// </summary>
        /// <param name="valor">Valor do filtro deve usar.</param>
        public FiltroMaiorQue(T valor) : base(CondicaoFiltro.MAIOR, valor) { }
    }
}
