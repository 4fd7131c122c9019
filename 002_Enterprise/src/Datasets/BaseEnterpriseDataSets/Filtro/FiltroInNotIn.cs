using System;
using System.Collections.Generic;
using Enterprise.DB;
using Enterprise.Utils;

namespace Enterprise.Datasets.Lib
{
    /// <summary>
    /// Classe base para filtros IN e NOT IN
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public abstract partial class FiltroInNotIn<T> : IFiltro, IDisposable
    {
        #region Propriedades

        /// <summary>
        /// Quantidade máxima de dados dentro de uma SQL.
        /// Passou desse limite então vai ser utilizado tabela temporária.
        /// </summary>
        private const int _QuantidadeMaximaDadosEmSQL = 5000;

        /// <summary>
        /// Alias for the temporary table inside the EXISTS subquery.
        /// </summary>
        private const string _nomeTabelaTemporaria = "TTD1";

        /// <summary>
        /// Operador do filtro, em filtros IN e NOT IN é "IN" mesmo e "NOT IN".
        /// </summary>
        public string Operador
        {
            get
            {
                return ObterOperador();
            }
        }

        /// <summary>
        /// Valor usado pelo filtro.
        /// </summary>
        public T Valor
        {
            get
            {
                return _valor;
            }
            set
            {
                // A new value invalidates both cached forms, so the next ToSqlWhere rebuilds from
                // the new array.
                _valor = value;

                // Reset
                if (TabelaTempDados != null)
                {
                    TabelaTempDados.ExcluirTabela();
                }
                _whereSqlInNotIn = null;
            }
        }
        /// <summary>
        /// Valor usado pelo filtro (privado).
        /// </summary>
        protected T _valor { get; set; }

        /// <summary>
        /// SQL montado com os valores do IN ou NOT IN.
        /// </summary>
        protected string _whereSqlInNotIn { get; set; }

        /// <summary>
        /// Tabela temporária para os filtros IN ou NOT IN quando excede o limite de 
        /// <see cref="_QuantidadeMaximaDadosEmSQL"/> dados.
        /// </summary>
        protected TabelaTemporaria TabelaTempDados { get; set; }

        /// <summary>
        /// Necessário para manipular tabela temporária (quando necessário executar SQL max).
        /// </summary>
        protected EnterpriseDBContext DbContext { get; set; }
        #endregion

        #region MÉTODOS PROTEGIDOS

        /// <inheritdoc />
        protected virtual string ObterOperador()
        {
            return "";
        }
        #endregion

        #region MÉTODOS PÚBLICOS
        /// <summary>
        /// Construtor da classe FiltroInNotIn.
        /// </summary>
        /// <param name="valor">Valor que o filtro deve usar.</param>
        /// <param name="dbContext">DBContext para execução de SQL quando necessário.</param>
        public FiltroInNotIn(T valor, EnterpriseDBContext dbContext)
        {
            // Valor is set before DbContext; the setter needs no context, and no table exists yet.
            this.Valor = valor;
            this.DbContext = dbContext;
        }

        /// <inheritdoc />
        public void Dispose()
        {
            // Only a table that was given a name is dropped; calling this twice repeats the same
            // guarded call.
            if (TabelaTempDados != null && !string.IsNullOrWhiteSpace(TabelaTempDados.Nome))
            {
                TabelaTempDados.ExcluirTabela();
            }
        }
        /// <inheritdoc />
        public bool PossuiValorReal()
        {
            Func<bool> ehTipoNaoNullable = () => { return Nullable.GetUnderlyingType(typeof(T)) == null; };
            bool valorPreenchido = FiltroPreenchido();

            if (valorPreenchido && !(Valor is Array))
            {
                valorPreenchido = (ehTipoNaoNullable() ? !EqualityComparer<T>.Default.Equals(Valor, default(T)) : true);
            }

            return valorPreenchido;
        }

        /// <inheritdoc />
        public string ToSqlWhere(string nomeColuna)
        {
            // Valor must be an array, or the cast throws. A null Valor throws on Length. An empty
            // array takes the inline path.
            Array arrayValores = (Array)(object)Valor;

            // Example: 5000 values stay inline, and 5001 values with a context go to a temporary
            // table. Without a DbContext, any size stays inline.
            bool usarTabelaTemporaria = arrayValores.Length > _QuantidadeMaximaDadosEmSQL && DbContext != null;

            if (usarTabelaTemporaria)
            {
                // The column type follows element 0 only: strings give VARCHAR(20), anything else
                // gives INT.
                bool eString = arrayValores.GetValue(0) is string;

                // The table is filled once and reused until Valor changes or the table loses its
                // name.
                if (TabelaTempDados == null || string.IsNullOrWhiteSpace(TabelaTempDados.Nome))
                {
                    string tipoColuna = eString ? "VARCHAR(20)" : "INT";

                    CriarEPreencherTabelaTemporaria(arrayValores, tipoColuna);
                }

                // Trailing spaces on the column are removed so that they do not prevent a match
                // with the stored values.
                string nomeColunaUsar = eString ? $"RTRIM({nomeColuna})" : nomeColuna;

                // Example: EXISTS(SELECT 1 FROM <table> TTD1 WHERE TTD1.VALOR = col).
                string retorno = (ObterOperador() == "NOT IN" ? "NOT EXISTS" : "EXISTS") + $"(SELECT 1 FROM {TabelaTempDados.Nome} {_nomeTabelaTemporaria} WHERE {_nomeTabelaTemporaria}.VALOR = {nomeColunaUsar})";

                return retorno;
            }

            return MontarClausulaInNotIn(nomeColuna, arrayValores);
        }

        /// <inheritdoc />
        public string ToSqlWhereInverso(string nomeColuna)
        {
            // The inverse is built by rewriting the generated text, so it depends on the exact
            // spacing and keywords produced above.
            string retorno = ToSqlWhere(nomeColuna);

            if (ObterOperador() == "IN")
            {
                if (retorno.StartsWith("EXISTS"))
                {
                    retorno = retorno.Replace("EXISTS", "NOT EXISTS");
                }
                else
                {
                    // Swapping ") OR " for ") AND " applies De Morgan's rule when the clause is
                    // several parenthesised IN groups joined by OR.
                    retorno = retorno.Replace(" IN ", " NOT IN ").Replace(") OR ", ") AND ");
                }
            }
            else
            {
                if (retorno.StartsWith("NOT EXISTS"))
                {
                    retorno = retorno.Replace("NOT EXISTS", "EXISTS");
                }
                else
                {
                    retorno = retorno.Replace(" NOT IN ", " IN ").Replace(") AND ", ") OR ");
                }
            }

            return retorno;
        }
        #endregion

        #region MÉTODOS PRIVADOS
        /// <summary>
        /// Monta cláusula IN ou NOT IN normal SQL.
        /// </summary>
        /// <param name="nomeColuna">Nome da coluna para usar na montagem SQL.</param>
        /// <param name="valores">Array de valores do IN ou NOT IN.</param>
        /// <returns></returns>
        private string MontarClausulaInNotIn(string nomeColuna, Array valores)
        {
            // The clause is cached with the [COL] placeholder, so one build serves any column name
            // until Valor changes.
            if (string.IsNullOrEmpty(_whereSqlInNotIn))
            {
                if (ObterOperador() == "NOT IN")
                {
                    _whereSqlInNotIn = SqlHelper.ToSqlWhereNotIn("[COL]", valores);
                }
                else
                {
                    _whereSqlInNotIn = SqlHelper.ToSqlWhereIn("[COL]", valores);
                }
            }

            string where = _whereSqlInNotIn.Replace("[COL]", nomeColuna);

            return where;
        }

        /// <summary>
        /// Cria e preenche tabela temporária que é necessária quando os valores do IN ou NOT IN
        /// são maiores que <see cref="_QuantidadeMaximaDadosEmSQL"/>.
        /// </summary>
        /// <param name="valores">Array de valores do IN ou NOT IN.</param>
        /// <param name="tipoColuna">Tipo da colunada tabela temporária.</param>
        protected void CriarEPreencherTabelaTemporaria(Array valores, string tipoColuna)
        {
            if (TabelaTempDados == null)
            {
                TabelaTempDados = new TabelaTemporaria();
            }

            // The table name depends on the operator, so IN and NOT IN filters use different
            // tables.
            string nomeTabela = ObterOperador() == "NOT IN" ? "FILTRONOTIN" : "FILTROIN";

            TabelaTempDados.CriarTabela(nomeTabela, $"VALOR {tipoColuna}", DbContext);

            string values = "";
            int i = 1;
            // Rows are inserted in batches of at most 1000. Example: 5001 values give six INSERTs,
            // five of 1000 rows and one of 1.
            for (int index = valores.Length - 1, arr = 0; arr <= index; arr++)
            {
                // Each value becomes a one-column row "(v)", with rows separated by a comma and a
                // newline.
                values += (string.IsNullOrWhiteSpace(values) ? "" : "," + Environment.NewLine) + "(" + SqlHelper.FormatarValorSql(valores.GetValue(arr), false) + ")";
                if (i == 1000 || arr == index)
                {
                    ExecutarSQL.Executar(DbContext, "INSERT INTO " + TabelaTempDados.Nome + " (VALOR) " + Environment.NewLine + "VALUES " + values);

                    i = 1;
                    values = "";
                }
                else
                {
                    i++;
                }
            }
        }

        /// <summary>
        /// Exclui tabela temporária caso ela tenha sido criada.
        /// </summary>
        public void ExcluirTabelaTemporaria()
        {
            // Same guard as Dispose; a filter whose table was never created does nothing.
            if (TabelaTempDados != null && !string.IsNullOrWhiteSpace(TabelaTempDados.Nome))
            {
                TabelaTempDados.ExcluirTabela();
            }
        }

        #endregion
    }
}
