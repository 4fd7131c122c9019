using Enterprise.DB;

namespace Enterprise.Datasets.Lib
{
    /// <summary>
    /// Filtro IN usado na DataSet
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class FiltroIn<T> : FiltroInNotIn<T>
    {
        /// <summary>
        /// Construtor da classe FiltroIn.
        /// </summary>
        /// <param name="valor">Valor que o filtro deve usar.</param>
        /// <param name="dbContext">DBContext para execução de SQL quando necessário.</param>
        public FiltroIn(T valor, EnterpriseDBContext dbContext) : base(valor, dbContext) { }

        /// <inheritdoc />
        protected override string ObterOperador()
        {
            // The base class compares this text literally to choose EXISTS or NOT EXISTS and to
            // build the inverse. A different spelling or case breaks both.
            return "IN";
        }

    }
}
