namespace Enterprise.Datasets.Lib
{
    /// <summary>
    /// Filtro maior ou igual usado na DataSet
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class FiltroMaiorOuIgual<T> : Filtro<T>
    {
        /// <summary>
        /// Construtor da classe Filtro Maior Ou Igual
        /// </summary>
        /// <param name="valor">Valor do filtro deve usar.</param>
        public FiltroMaiorOuIgual(T valor) : base(CondicaoFiltro.MAIOR_IGUAL, valor) { }
    }
}
