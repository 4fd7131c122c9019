using System;
using Enterprise.DB;
using GalraRo.Core;

namespace Enterprise.Datasets.Lib
{
    /// <summary>
    /// Filtro para período de data
    /// </summary>
    public class FiltroPeriodo : IFiltro
    {
        /// <summary>
        /// Período de data inicial
        /// </summary>
        public DateTime? DataInicial
        {
            get
            {
                // Read-only to callers; subclasses change the range through the protected
                // properties.
                return this._DataInicial;
            }
        }

        /// <summary>
        /// Período de data final
        /// </summary>
        public DateTime? DataFinal
        {
            get
            {
                return this._DataFinal;
            }
        }

        /// <summary>
        /// Propriedade data inicial
        /// </summary> 
        protected DateTime? _DataInicial { get; set; }

        /// <summary>
        /// Propriedade data final
        /// </summary> 
        protected DateTime? _DataFinal { get; set; }

        /// <summary>
        /// Construtor do objeto
        /// </summary>
        /// <param name="dataInicial"></param>
        /// <param name="dataFinal"></param>
        public FiltroPeriodo(DateTime? dataInicial, DateTime? dataFinal)
        {
            // The order is not checked; an initial date later than the final date is kept as
            // given.
            this._DataInicial = dataInicial;
            this._DataFinal = dataFinal;
        }

        /// <summary>
        /// Indica se o filtro está preenchido
        /// </summary>
        public bool FiltroPreenchido()
        {
            // Either end is enough, so an open-ended period such as "from X" or "up to Y" counts
            // as filled.
            return this._DataInicial.PossuiValor() || this._DataFinal.PossuiValor();
        }


        /// <inheritdoc />
        public bool PossuiValorReal()
        {
            // Unlike Filtro<T>, there is no default-value check, so DateTime.MinValue counts as a
            // real date.
            return FiltroPreenchido();
        }

        /// <inheritdoc />
        public string ToSqlWhere(string nomeColuna)
        {
            // Either date may be null here; the helper receives both ends as they are.
            string whereSqlPeriodo = SqlHelper.ToSqlWherePeriodo(nomeColuna, this._DataInicial, this._DataFinal);

            return whereSqlPeriodo;
        }
    }
}
