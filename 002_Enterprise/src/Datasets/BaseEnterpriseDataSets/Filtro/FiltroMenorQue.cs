namespace Enterprise.Datasets.Lib
{
    /// <summary>
    /// Filtro menor que usado na DataSet
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class FiltroMenorQue<T> : Filtro<T>
    {
        /// <summary>
        /// Construtor da classe Filtro Menor Que
        /// </summary>
        /// <param name="valor">Valor do filtro deve usar.</param>
        public FiltroMenorQue(T valor) : base(CondicaoFiltro.MENOR, valor) { }
    }
}
