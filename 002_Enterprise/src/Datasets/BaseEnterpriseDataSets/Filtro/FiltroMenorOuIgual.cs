namespace Enterprise.Datasets.Lib
{
    /// <summary>
    /// Filtro menor ou igual usado na DataSet
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class FiltroMenorOuIgual<T> : Filtro<T>
    {
        /// <summary>
        /// Construtor da classe Filtro Menor Ou Igual
        /// </summary>
        /// <param name="valor">Valor do filtro deve usar.</param>
        public FiltroMenorOuIgual(T valor) : base(CondicaoFiltro.MENOR_IGUAL, valor) { }
    }
}
