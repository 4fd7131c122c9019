using Enterprise.DB;

namespace Enterprise.Datasets.Lib
{
    /// <summary>
    /// Filtro NOT IN usado na DataSet
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class FiltroNotIn<T> : FiltroInNotIn<T>
    {
        /// <summary>
        /// Construtor da classe FiltroNotIn.
        /// </summary>
        /// <param name="valor">Valor que o filtro deve usar.</param>
        /// <param name="dbContext">DBContext para execução de SQL quando necessário.</param>
        public FiltroNotIn(T valor, EnterpriseDBContext dbContext) : base(valor, dbContext) { }

        /// <inheritdoc />
        protected override string ObterOperador()
        {
            // The base class compares this text literally to choose NOT EXISTS, the table name and
            // the inverse. A different spelling breaks those checks.
            return "NOT IN";
        }

    }
}
