/*
 * Builds the SQL condition for a product class filter. When the mask marks the value as synthetic,
 * each operator is rewritten as a range that starts at the value and ends before the next sibling
 * class from the mask. Otherwise, or for operators not handled here, the plain Filtro<string>
 * output is used.
 */
using Enterprise.DB;

namespace Enterprise.Datasets.Lib
{
    /// <summary>
    /// Filtra produtos por classe
    /// </summary>
    public class FiltroClasse : Filtro<string>
    {
        /// <summary>
        /// May be null; a null mask turns off the range rewriting.
        /// </summary>
        private readonly MascaraClasseProduto _mascara;

        /// <summary>
        /// construtor da classe
        /// </summary>
        /// <param name="operador"></param>
        /// <param name="valor"></param>
        /// <param name="mascara"></param>
        public FiltroClasse(string operador, string valor, MascaraClasseProduto mascara) : base(operador, valor)
        {
            this._mascara = mascara;
        }

        /// <summary>
        /// formando a condição where da clasula SQL e retorna
        /// </summary>
        /// <param name="nomeColuna"></param>
        /// <returns></returns>
        public override string ToSqlWhere(string nomeColuna)
        {
            // Só faz sentido tratar se for uma classe sintética.
            if (_mascara == null || !_mascara.EhSintetica(Valor))
            {
                return base.ToSqlWhere(nomeColuna);
            }

            // Valor em formato SQL
            string valorSQL = SqlHelper.FormatarValorSql(Valor, false);

            // Valor da próxima classe irmã
            string valorProximaIrmaSQL = _mascara.ProximaClasseIrma(Valor);
            // A null sibling means the range has no upper bound.
            valorProximaIrmaSQL = valorProximaIrmaSQL == null ? null : SqlHelper.FormatarValorSql(valorProximaIrmaSQL, false);

            if (Operador == CondicaoFiltro.MAIOR)
            {
                // Anything greater must lie at or after the next sibling; with no sibling no row
                // qualifies.
                return valorProximaIrmaSQL != null ? $"{nomeColuna} >= {valorProximaIrmaSQL}" : "1 = 0";
            }
            if (Operador == CondicaoFiltro.IGUAL || Operador == CondicaoFiltro.MAIOR_IGUAL)
            {
                if (valorProximaIrmaSQL != null && Operador == CondicaoFiltro.IGUAL)
                {
                    // Equality becomes the half-open range [value, sibling).
                    return $"({nomeColuna} >= {valorSQL} AND {nomeColuna} < {valorProximaIrmaSQL})";
                }

                // Reached for MAIOR_IGUAL, or for IGUAL when there is no sibling, so only the
                // lower bound applies.
                return $"{nomeColuna} >= {valorSQL}";
            }
            if (Operador == CondicaoFiltro.DIFERENTE)
            {
                if (valorProximaIrmaSQL != null)
                {
                    // Negates the same range that IGUAL builds.
                    return $"NOT ({nomeColuna} >= {valorSQL} AND {nomeColuna} < {valorProximaIrmaSQL})";
                }

                return $"{nomeColuna} < {valorSQL}";
            }
            if (Operador == CondicaoFiltro.MENOR_IGUAL)
            {
                if (valorProximaIrmaSQL != null)
                {
                    // Less-or-equal keeps everything before the sibling, including the whole
                    // range.
                    return $"{nomeColuna} < {valorProximaIrmaSQL}";
                }

                // With no upper bound, every row matches.
                return "1 = 1";
            }
            if (Operador == CondicaoFiltro.MENOR)
            {
                return $"{nomeColuna} < {valorSQL}";
            }

            // Other operators, such as IN, get no range rewriting.
            return base.ToSqlWhere(nomeColuna);
        }
    }
}
