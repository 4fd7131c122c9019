using Enterprise.DB;
using System;
using System.Collections.Generic;

namespace Enterprise.Datasets.Lib
{
    /// <summary>
    /// Classe para filtros da DataSet
    /// </summary>    
    /// <typeparam name="T"></typeparam>
    public partial class Filtro<T> : IFiltro
    {
        /// <summary>
        /// Operador do filtro
        /// </summary>
        public string Operador { get; set; }
        /// <summary>
        /// Valor do filtro
        /// </summary>
        public T Valor { get; set; }

        /// <summary>
        /// Construtor da classe Filtro
        /// </summary>
        /// <param name="operador">Informar o tipo do filtro</param>
        /// <param name="valor">Informar o valor do filtro</param>
        public Filtro(string operador, T valor)
        {
            this.Operador = operador;
            this.Valor = valor;
        }

        /// <summary>
        /// Formando a condição where da clásula SQL e retorna
        /// </summary>
        /// <param name="nomeColuna">Informar a coluna</param>
        /// <returns>Retorna string contendo a condição where formando, ex ([COLUNA] = ?)</returns>
        public virtual string ToSqlWhere(string nomeColuna)
        {
            return SqlHelper.ToSqlWhere(nomeColuna, Valor, Operador, null);
        }
        /// <summary>
        /// Formando a condição where da clásula SQL e retorna
        /// </summary>
        /// <param name="nomeColuna">Informar a coluna</param>
        /// <param name="dataMenorIgualSomarMaisUm">Informar se caso data, somar mais 1 somente se dataMenorIgualSomarMaisUm é true</param>
        /// <returns>Retorna string contendo a condição where formando, ex ([COLUNA] = ?)</returns>
        public virtual string ToSqlWhere(string nomeColuna, bool dataMenorIgualSomarMaisUm = true)
        {
            // Reached only when the bool is passed explicitly, since a one-argument call binds to
            // the overload without optional parameters. Convert.ToDateTime throws when Valor
            // cannot be converted to a date.
            return SqlHelper.ToSqlWhere(nomeColuna, Convert.ToDateTime(Valor), Operador, null,dataMenorIgualSomarMaisUm);
        }



        /// <summary>
        /// Indica se a propriedade Valor possui valor "real", ou seja, não é apenas nulo ou em branco.
        /// </summary>
        /// <returns>True caso possua valor, caso contrário false.</returns>
        public bool PossuiValorReal()
        {
            // Reference types also count as non-nullable here, so a null string is compared with
            // default and treated as empty.
            Func<bool> ehTipoNaoNullable = () => { return Nullable.GetUnderlyingType(typeof(T)) == null; };
            // FiltroPreenchido decides first; the default-value check can only turn a filled
            // result into false.
            bool valorPreenchido = FiltroPreenchido();

            // Arrays skip the default check, so any array that FiltroPreenchido accepts counts as
            // real.
            if (valorPreenchido && !(Valor is Array))
            {
                // For non-nullable T, default values such as 0, false or DateTime.MinValue count
                // as empty. For Nullable<T>, the FiltroPreenchido result stands.
                valorPreenchido = (ehTipoNaoNullable() ? !EqualityComparer<T>.Default.Equals(Valor, default(T)) : true);
            }

            return (valorPreenchido);
        }
        /// <summary>
        /// Formata valor do objeto Valor para string
        /// </summary>
        /// <returns>Retorna string formatada sem aspas</returns>
        public string ToStringSqlValor()
        {
            return Enterprise.DB.SqlHelper.FormatarValorSql(Valor, false);
        }
    }
}
