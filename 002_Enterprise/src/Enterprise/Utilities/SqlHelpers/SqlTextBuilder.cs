/*
 * Builds SQL text and a list of named parameters in one mutable builder, and each fluent method
 * returns the same instance so calls can be chained. Text grows in _Texto in four ways: Adicionar
 * puts a piece on a new line, Concatenar appends it directly, and the And variants add an AND
 * prefix either on a new line or after a space. Condition methods get their text from SqlHelper,
 * pass it this builder's parameter list, and then join the result in one of those four ways. The
 * final text and the backing list go to ExecutarSQL to read, page or execute.
 */
using System.Collections.Generic;
using Enterprise.Datasets.Lib;
using Enterprise.DB.Utils;
using System;
using System.Linq;
using Enterprise.Datasets;

namespace Enterprise.DB
{
    /// <summary>
    /// The text starts as null unless the constructor receives some. Limpar resets it to an empty
    /// string rather than back to null.
    /// </summary>
    public class SqlTextBuilder
    {
        /// <summary>
        /// Returns null when nothing was given to the constructor and nothing has been appended
        /// since.
        /// </summary>
        public string Texto
        {
            get => _Texto;
        }

        /// <summary>
        /// Reads the backing list directly, so getting the declaration never creates the list. A
        /// null or empty list yields an empty string.
        /// </summary>
        public string DeclaracaoParametros
        {
            get
            {
                if (_ParametrosSql?.Count > 0)
                    return ExecutarSQLExtensions.MontarDeclaracaoParametros(_ParametrosSql);

                return "";
            }
        }


        protected string _Texto { get; set; }
        /// <summary>
        /// When true, ParametrosSql returns null, and AdicionarParametro and ImportarParametros add
        /// nothing.
        /// </summary>
        protected bool _DesativarParametros { get; set; }


        public List<ParametroSQL> ParametrosSql
        {
            // Creates the list the first time it is read. Reading this property on another builder
            // therefore creates a list there too. It returns null when parameters are disabled, so
            // callers that may meet such a builder use ?. as AdicionarWhere does.
            get => _DesativarParametros ? null : _ParametrosSql ?? (_ParametrosSql = new List<ParametroSQL>());
        }
        /// <summary>
        /// Stays null until ParametrosSql is read. The execution methods pass this field rather
        /// than the property, so they send null when the list was never touched.
        /// </summary>
        protected List<ParametroSQL> _ParametrosSql { get; set; }


        public SqlTextBuilder()
        {
        }

        /// <summary>
        /// Passing true makes the builder collect text only; parameter calls have no effect.
        /// </summary>
        public SqlTextBuilder(bool desativarParametros)
        {
            _DesativarParametros = desativarParametros;
        }

        public SqlTextBuilder(string texto)
        {
            _Texto = texto;
        }

        /// <summary>
        /// Skips null or empty pieces and inserts Environment.NewLine only between pieces, never
        /// before the first. For example, "SELECT *" followed by "FROM T" gives "SELECT *", a
        /// newline, "FROM T". A whitespace-only piece passes this check and is appended.
        /// </summary>
        public SqlTextBuilder Adicionar(string texto)
        {
            if (!string.IsNullOrEmpty(texto))
            {
                _Texto += (!string.IsNullOrEmpty(_Texto) ? Environment.NewLine : "") + texto;
            }
            return this;
        }

        /// <summary>
        /// Returns the text unchanged when it is blank or already starts, after leading whitespace,
        /// with "AND " in any case. So "  and a = 1" is kept as it is, while "a = 1" gets the
        /// prefix through InserirNoInicioMantendoIdentacao.
        /// </summary>
        public string And(string texto)
        {
            if (string.IsNullOrWhiteSpace(texto) || texto.TrimStart().StartsWith("AND ", StringComparison.InvariantCultureIgnoreCase))
                return texto;

            return texto.InserirNoInicioMantendoIdentacao("AND ");
        }

        /// <summary>
        /// Uses IsNullOrWhiteSpace, unlike Adicionar, so a whitespace-only piece is dropped here.
        /// Otherwise it follows Adicionar's newline rule and adds the AND prefix when needed.
        /// </summary>
        public SqlTextBuilder AdicionarAnd(string texto)
        {
            if (!string.IsNullOrWhiteSpace(texto))
            {
                _Texto += (!string.IsNullOrEmpty(_Texto) ? Environment.NewLine : "") + And(texto);
            }
            return this;
        }

        /// <summary>
        /// Adds "WHERE " only when the piece does not already start with it, ignoring case and
        /// leading whitespace. The result goes on its own line.
        /// </summary>
        public SqlTextBuilder AdicionarWhere(string texto)
        {
            if (!string.IsNullOrWhiteSpace(texto))
            {
                if (!texto.TrimStart().StartsWith("WHERE ", StringComparison.OrdinalIgnoreCase))
                    texto = texto.InserirNoInicioMantendoIdentacao("WHERE ");

                _Texto += (!string.IsNullOrEmpty(_Texto) ? Environment.NewLine : "") + texto;
            }
            return this;
        }

        public SqlTextBuilder AdicionarWhere(SqlTextBuilder where)
        {
            // ToString can return null for an empty builder; ?. keeps that null, and the blank
            // check below then skips everything.
            var v = where.ToString()?.TrimStart();

            if (!string.IsNullOrWhiteSpace(v))
            {
                if (!v.TrimStart().StartsWith("WHERE ", StringComparison.OrdinalIgnoreCase))
                    v = v.InserirNoInicioMantendoIdentacao("WHERE ");

                _Texto += (!string.IsNullOrEmpty(_Texto) ? Environment.NewLine : "") + v;

                // Copies the other builder's parameters only when its text was non-empty. Names
                // already in this list are not filtered out here, unlike in ImportarParametros.
                // The ?. on this builder's ParametrosSql skips the copy when parameters are
                // disabled.
                if (where.ParametrosSql?.Count > 0)
                    ParametrosSql?.AddRange(where.ParametrosSql);
            }
            return this;
        }

        /// <summary>
        /// Appends a newline even to empty text. After that the text is non-empty, so the next
        /// Adicionar adds a second newline and leaves a blank line.
        /// </summary>
        public SqlTextBuilder QuebrarLinha()
        {
            _Texto += Environment.NewLine;
            return this;
        }

        /// <summary>
        /// Appends with no separator, so the caller must supply any spaces. Null adds nothing.
        /// </summary>
        public SqlTextBuilder Concatenar(string texto)
        {
            _Texto += texto;
            return this;
        }

        public SqlTextBuilder ConcatenarAnd(string texto)
        {
            if (!string.IsNullOrEmpty(texto))
            {
                // Keeps the piece on the current line and adds a space unless the text already
                // ends in one. Null text also gets the space, because ?. yields null, which is not
                // ' '. For example, "WHERE a = 1" plus "b = 2" gives "WHERE a = 1 AND b = 2".
                _Texto += (_Texto?.LastOrDefault() != ' ' ? " " : "") + And(texto);
            }
            return this;
        }

        /// <summary>
        /// Clears the existing list instead of discarding it, so later reads of ParametrosSql see
        /// the same list.
        /// </summary>
        public void Limpar()
        {
            _Texto = "";
            _ParametrosSql?.Clear();
        }

        /// <summary>
        /// Appends the other builder's text directly, with no newline or space between. Its
        /// parameters are merged only when that text is non-empty.
        /// </summary>
        public SqlTextBuilder Importar(SqlTextBuilder textBuilder)
        {
            var texto = textBuilder.ToString();
            if (!string.IsNullOrEmpty(texto))
            {
                _Texto += textBuilder.ToString();

                // Reading textBuilder.ParametrosSql creates the source list if it was null. It
                // returns null when the source has parameters disabled, and ImportarParametros
                // ignores a null list.
                ImportarParametros(textBuilder.ParametrosSql);
            }
            return this;
        }

        /// <summary>
        /// Same flow as the overload above, taking both text and parameters from a SqlQueryBuilder.
        /// </summary>
        public SqlTextBuilder Importar(SqlQueryBuilder queryBuilder)
        {
            var texto = queryBuilder.ToString();
            if (!string.IsNullOrEmpty(texto))
            {
                _Texto += queryBuilder.ToString();

                ImportarParametros(queryBuilder.ParametrosSql);
            }
            return this;
        }

        /// <summary>
        /// Merges parameters without touching the text, for cases where the text was added some
        /// other way.
        /// </summary>
        public SqlTextBuilder ImportarParametros(SqlTextBuilder textBuilder)
        {
            ImportarParametros(textBuilder.ParametrosSql);
            return this;
        }

        public SqlTextBuilder ImportarParametros(SqlQueryBuilder queryBuilder)
        {
            ImportarParametros(queryBuilder.ParametrosSql);
            return this;
        }

        /// <summary>
        /// Merges by parameter name; names already present keep their existing values.
        /// </summary>
        protected void ImportarParametros(List<ParametroSQL> lista)
        {
            if (!_DesativarParametros && lista != null)
            {
                // ExceptBy compares Nome with the default string comparer, which is
                // case-sensitive, and also yields each incoming name only once. For example, with
                // @a existing and incoming @a, @b, @b, only the first @b is added.
                var paramsQueNaoExistem = lista.ExceptBy(ParametrosSql.Select(p => p.Nome), p => p.Nome);
                ParametrosSql.AddRange(paramsQueNaoExistem);
            }
        }

        /// <summary>
        /// Adds the parameter without checking for duplicates, so calling it twice with one name
        /// leaves two entries.
        /// </summary>
        public SqlTextBuilder AdicionarParametro(string nomeParametro, object valorParametro)
        {
            if (!_DesativarParametros)
            {
                ParametrosSql.Add(new ParametroSQL() { Nome = nomeParametro, Valor = valorParametro });
            }
            return this;
        }

        /// <summary>
        /// May return null; the Importar methods and MontarComandoSql check for that before using
        /// it.
        /// </summary>
        public override string ToString()
        {
            return _Texto;
        }

        public List<T> BuscarDados<T>(EnterpriseDBContext dbContext, bool usarConexaoTransacao = false, bool aplicarTrimEmStrings = false)
            where T : class, new()
        {
            // Sends the current text and the backing list, which may be null, to ExecutarSQL,
            // which maps the rows to T.
            var result = ExecutarSQL.ReadAsObject<T>(this.ToString(), dbContext, this._ParametrosSql, usarConexaoTransacao, aplicarTrimEmStrings);
            return result;
        }

        public List<dynamic> BuscarDadosDinamicos(EnterpriseDBContext dbContext, bool usarConexaoTransacao = false, bool aplicarTrimEmStrings = false)
        {
            var result = ExecutarSQL.ReadAsDynamic(this.ToString(), dbContext, this._ParametrosSql, usarConexaoTransacao, aplicarTrimEmStrings);
            return result;
        }

        /// <summary>
        /// Page number and page size are passed on unchanged; ExecutarSQL does the paging on this
        /// text.
        /// </summary>
        public PagedResult<T> BuscarDadosPaginados<T>(int numeroPagina, int tamanhoPagina, EnterpriseDBContext dbContext, bool usarConexaoTransacao = false, bool aplicarTrimEmStrings = false)
            where T : class, new()
        {
            var result = ExecutarSQL.RetornarPaginado<T>(this.ToString(), numeroPagina, tamanhoPagina, dbContext, this._ParametrosSql, usarConexaoTransacao, aplicarTrimEmStrings);
            return result;
        }

        public void Executar(EnterpriseDBContext dbContext)
        {
            ExecutarSQL.Executar(dbContext, this.ToString(), this._ParametrosSql);
        }

        public DataReaderMU BuscarDadosDataReaderMU(EnterpriseDBContext dbContext, bool usarConexaoTransacao = false)
        {
            var result = ExecutarSQL.RetornarDataReaderMU(this.ToString(), dbContext, this._ParametrosSql, usarConexaoTransacao);
            return result;
        }

        /// <summary>
        /// The flag chooses between the transaction-aware reader and the plain reader.
        /// </summary>
        public System.Data.Common.DbDataReader BuscarDadosDataReader(EnterpriseDBContext dbContext, bool usarConexaoTransacao = false)
        {
            if (usarConexaoTransacao)
                return ExecutarSQL.RetornarDataReaderViaTransacao(this.ToString(), dbContext, this._ParametrosSql);

            return ExecutarSQL.RetornarDataReader(this.ToString(), dbContext, this._ParametrosSql);
        }


        /// <summary>
        /// Joins only SqlQueryBuilder, SqlTextBuilder and string arguments; other types and nulls
        /// are skipped. Only the text is collected: no parameters are returned.
        /// </summary>
        public static string MontarComandoSql(params object[] parametros)
        {
            string sql = "";
            foreach (var parametro in parametros)
            {
                if (parametro is SqlQueryBuilder || parametro is SqlTextBuilder)
                {
                    var v = parametro.ToString();
                    // A newline goes in only when both the new piece and the text so far are
                    // non-blank. So ("SELECT 1", "", a builder holding "FROM T") gives "SELECT 1",
                    // a newline, "FROM T", and a whitespace-only piece is appended without a
                    // separator.
                    sql += (!string.IsNullOrWhiteSpace(v) && !string.IsNullOrWhiteSpace(sql) ? Environment.NewLine : "") + v;
                }
                else if (parametro is string)
                {
                    var v = parametro.ToString();
                    sql += (!string.IsNullOrWhiteSpace(v) && !string.IsNullOrWhiteSpace(sql) ? Environment.NewLine : "") + v;
                }
            }

            return sql;
        }




        /// <summary>
        /// In this group, SqlHelper writes the condition using this builder's parameter list, and
        /// the result goes on its own line through Adicionar with no connector. An empty result
        /// adds nothing.
        /// </summary>
        public SqlTextBuilder AdicionarCondicao(string nomeColuna, IFiltro filtro)
        {
            Adicionar(SqlHelper.ToSqlWhere(nomeColuna, filtro, this.ParametrosSql));
            return this;
        }

        public SqlTextBuilder AdicionarCondicao(string nomeColuna, object valor, string operador = "=")
        {
            // Passes false for the final-date flag, so only the DateTime? overload uses it. A
            // DateTime argument binds to that overload, because DateTime? converts to object but
            // not the other way around.
            Adicionar(SqlHelper.ToSqlWhere(nomeColuna, valor, operador, this.ParametrosSql, false));
            return this;
        }

        public SqlTextBuilder AdicionarCondicao(string nomeColuna, DateTime? data, string operador = "=", bool dataFinalSomarMaisUm = true)
        {
            // dataFinalSomarMaisUm defaults to true and is passed to SqlHelper together with the
            // date and operator.
            Adicionar(SqlHelper.ToSqlWhere(nomeColuna, data, operador, this.ParametrosSql, dataFinalSomarMaisUm));
            return this;
        }

        public SqlTextBuilder AdicionarCondicaoPeriodo(string nomeColuna, FiltroMaiorOuIgual<DateTime> inicio, FiltroMenorOuIgual<DateTime> fim, bool dataFinalSomarMaisUm = true)
        {
            // The start and end filters go to SqlHelper together, and it decides how to write the
            // range.
            Adicionar(SqlHelper.ToSqlWherePeriodo(nomeColuna, inicio, fim, this.ParametrosSql, dataFinalSomarMaisUm));
            return this;
        }

        public SqlTextBuilder AdicionarCondicaoPeriodo(string nomeColuna, DateTime? dataInicial, DateTime? dataFinal, bool dataFinalSomarMaisUm = true)
        {
            Adicionar(SqlHelper.ToSqlWherePeriodo(nomeColuna, dataInicial, dataFinal, this.ParametrosSql, dataFinalSomarMaisUm));
            return this;
        }


        /// <summary>
        /// OID and ID conditions each take one integer value and go to different SqlHelper methods.
        /// </summary>
        public SqlTextBuilder AdicionarCondicaoOID(string nomeColuna, int oid)
        {
            Adicionar(SqlHelper.ToSqlWhereOID(nomeColuna, oid, this.ParametrosSql));
            return this;
        }

        public SqlTextBuilder AdicionarCondicaoID(string nomeColuna, int id)
        {
            Adicionar(SqlHelper.ToSqlWhereID(nomeColuna, id, this.ParametrosSql));
            return this;
        }


        /// <summary>
        /// The Array and List&lt;T&gt; overloads both pass the values to ToSqlWhereIn, as does the
        /// NotIn pair below with ToSqlWhereNotIn.
        /// </summary>
        public SqlTextBuilder AdicionarCondicaoIn(string nomeColuna, Array valor)
        {
            Adicionar(SqlHelper.ToSqlWhereIn(nomeColuna, valor, this.ParametrosSql));
            return this;
        }

        public SqlTextBuilder AdicionarCondicaoIn<T>(string nomeColuna, List<T> valor)
        {
            Adicionar(SqlHelper.ToSqlWhereIn(nomeColuna, valor, this.ParametrosSql));
            return this;
        }

        public SqlTextBuilder AdicionarCondicaoNotIn(string nomeColuna, Array valor)
        {
            Adicionar(SqlHelper.ToSqlWhereNotIn(nomeColuna, valor, this.ParametrosSql));
            return this;
        }

        public SqlTextBuilder AdicionarCondicaoNotIn<T>(string nomeColuna, List<T> valor)
        {
            Adicionar(SqlHelper.ToSqlWhereNotIn(nomeColuna, valor, this.ParametrosSql));
            return this;
        }


        /// <summary>
        /// Passes both hierarchy bounds to SqlHelper as given; this builder does not validate them.
        /// </summary>
        public SqlTextBuilder AdicionarCondicaoFaixaHierarquia(string nomeColuna, string hierarquiaInicio, string hierarquiaFim)
        {
            Adicionar(SqlHelper.ToSqlWhereFaixaHierarquia(nomeColuna, hierarquiaInicio, hierarquiaFim, this.ParametrosSql));
            return this;
        }


        /// <summary>
        /// In this group, the generated condition is appended right after the current text through
        /// Concatenar, with no newline, space or AND.
        /// </summary>
        public SqlTextBuilder ConcatenarCondicao(string nomeColuna, IFiltro filtro)
        {
            Concatenar(SqlHelper.ToSqlWhere(nomeColuna, filtro, this.ParametrosSql));
            return this;
        }

        public SqlTextBuilder ConcatenarCondicao(string nomeColuna, object valor, string operador = "=")
        {
            Concatenar(SqlHelper.ToSqlWhere(nomeColuna, valor, operador, this.ParametrosSql, false));
            return this;
        }

        public SqlTextBuilder ConcatenarCondicao(string nomeColuna, DateTime? data, string operador = "=", bool dataFinalSomarMaisUm = true)
        {
            Concatenar(SqlHelper.ToSqlWhere(nomeColuna, data, operador, this.ParametrosSql, dataFinalSomarMaisUm));
            return this;
        }

        public SqlTextBuilder ConcatenarCondicaoPeriodo(string nomeColuna, FiltroMaiorOuIgual<DateTime> inicio, FiltroMenorOuIgual<DateTime> fim, bool dataFinalSomarMaisUm = true)
        {
            Concatenar(SqlHelper.ToSqlWherePeriodo(nomeColuna, inicio, fim, this.ParametrosSql, dataFinalSomarMaisUm));
            return this;
        }

        public SqlTextBuilder ConcatenarCondicaoPeriodo(string nomeColuna, DateTime? dataInicial, DateTime? dataFinal, bool dataFinalSomarMaisUm = true)
        {
            Concatenar(SqlHelper.ToSqlWherePeriodo(nomeColuna, dataInicial, dataFinal, this.ParametrosSql, dataFinalSomarMaisUm));
            return this;
        }

        /// <summary>
        /// Same as AdicionarCondicaoOID, but joined with no separator.
        /// </summary>
        public SqlTextBuilder ConcatenarCondicaoOID(string nomeColuna, int oid)
        {
            Concatenar(SqlHelper.ToSqlWhereOID(nomeColuna, oid, this.ParametrosSql));
            return this;
        }

        public SqlTextBuilder ConcatenarCondicaoID(string nomeColuna, int id)
        {
            Concatenar(SqlHelper.ToSqlWhereID(nomeColuna, id, this.ParametrosSql));
            return this;
        }


        public SqlTextBuilder ConcatenarCondicaoIn(string nomeColuna, Array valor)
        {
            Concatenar(SqlHelper.ToSqlWhereIn(nomeColuna, valor, this.ParametrosSql));
            return this;
        }

        public SqlTextBuilder ConcatenarCondicaoIn<T>(string nomeColuna, List<T> valor)
        {
            Concatenar(SqlHelper.ToSqlWhereIn(nomeColuna, valor, this.ParametrosSql));
            return this;
        }

        /// <summary>
        /// NOT IN forms of ConcatenarCondicaoIn; the generated text is appended directly as well.
        /// </summary>
        public SqlTextBuilder ConcatenarCondicaoNotIn(string nomeColuna, Array valor)
        {
            Concatenar(SqlHelper.ToSqlWhereNotIn(nomeColuna, valor, this.ParametrosSql));
            return this;
        }

        public SqlTextBuilder ConcatenarCondicaoNotIn<T>(string nomeColuna, List<T> valor)
        {
            Concatenar(SqlHelper.ToSqlWhereNotIn(nomeColuna, valor, this.ParametrosSql));
            return this;
        }


        public SqlTextBuilder ConcatenarCondicaoFaixaHierarquia(string nomeColuna, string hierarquiaInicio, string hierarquiaFim)
        {
            Concatenar(SqlHelper.ToSqlWhereFaixaHierarquia(nomeColuna, hierarquiaInicio, hierarquiaFim, this.ParametrosSql));
            return this;
        }




        /// <summary>
        /// In this group, each condition goes on a new line with an AND prefix through
        /// AdicionarAnd. A blank result from SqlHelper adds nothing.
        /// </summary>
        public SqlTextBuilder AdicionarAndCondicao(string nomeColuna, IFiltro filtro)
        {
            AdicionarAnd(SqlHelper.ToSqlWhere(nomeColuna, filtro, this.ParametrosSql));
            return this;
        }

        public SqlTextBuilder AdicionarAndCondicao(string nomeColuna, object valor, string operador = "=")
        {
            AdicionarAnd(SqlHelper.ToSqlWhere(nomeColuna, valor, operador, this.ParametrosSql, false));
            return this;
        }

        public SqlTextBuilder AdicionarAndCondicao(string nomeColuna, DateTime? data, string operador = "=", bool dataFinalSomarMaisUm = true)
        {
            AdicionarAnd(SqlHelper.ToSqlWhere(nomeColuna, data, operador, this.ParametrosSql, dataFinalSomarMaisUm));
            return this;
        }

        public SqlTextBuilder AdicionarAndCondicaoPeriodo(string nomeColuna, FiltroMaiorOuIgual<DateTime> inicio, FiltroMenorOuIgual<DateTime> fim, bool dataFinalSomarMaisUm = true)
        {
            AdicionarAnd(SqlHelper.ToSqlWherePeriodo(nomeColuna, inicio, fim, this.ParametrosSql, dataFinalSomarMaisUm));
            return this;
        }

        public SqlTextBuilder AdicionarAndCondicaoPeriodo(string nomeColuna, DateTime? dataInicial, DateTime? dataFinal, bool dataFinalSomarMaisUm = true)
        {
            AdicionarAnd(SqlHelper.ToSqlWherePeriodo(nomeColuna, dataInicial, dataFinal, this.ParametrosSql, dataFinalSomarMaisUm));
            return this;
        }

        /// <summary>
        /// Integer-key forms of the AND-on-new-line conditions.
        /// </summary>
        public SqlTextBuilder AdicionarAndCondicaoOID(string nomeColuna, int oid)
        {
            AdicionarAnd(SqlHelper.ToSqlWhereOID(nomeColuna, oid, this.ParametrosSql));
            return this;
        }

        public SqlTextBuilder AdicionarAndCondicaoID(string nomeColuna, int id)
        {
            AdicionarAnd(SqlHelper.ToSqlWhereID(nomeColuna, id, this.ParametrosSql));
            return this;
        }


        public SqlTextBuilder AdicionarAndCondicaoIn(string nomeColuna, Array valor)
        {
            AdicionarAnd(SqlHelper.ToSqlWhereIn(nomeColuna, valor, this.ParametrosSql));
            return this;
        }

        public SqlTextBuilder AdicionarAndCondicaoIn<T>(string nomeColuna, List<T> valor)
        {
            AdicionarAnd(SqlHelper.ToSqlWhereIn(nomeColuna, valor, this.ParametrosSql));
            return this;
        }

        /// <summary>
        /// NOT IN forms using AdicionarAnd, with the same rules for Array and List&lt;T&gt;.
        /// </summary>
        public SqlTextBuilder AdicionarAndCondicaoNotIn(string nomeColuna, Array valor)
        {
            AdicionarAnd(SqlHelper.ToSqlWhereNotIn(nomeColuna, valor, this.ParametrosSql));
            return this;
        }

        public SqlTextBuilder AdicionarAndCondicaoNotIn<T>(string nomeColuna, List<T> valor)
        {
            AdicionarAnd(SqlHelper.ToSqlWhereNotIn(nomeColuna, valor, this.ParametrosSql));
            return this;
        }


        public SqlTextBuilder AdicionarAndCondicaoFaixaHierarquia(string nomeColuna, string hierarquiaInicio, string hierarquiaFim)
        {
            AdicionarAnd(SqlHelper.ToSqlWhereFaixaHierarquia(nomeColuna, hierarquiaInicio, hierarquiaFim, this.ParametrosSql));
            return this;
        }


        /// <summary>
        /// In this group, each condition stays on the current line, preceded by a space and AND
        /// through ConcatenarAnd.
        /// </summary>
        public SqlTextBuilder ConcatenarAndCondicao(string nomeColuna, IFiltro filtro)
        {
            ConcatenarAnd(SqlHelper.ToSqlWhere(nomeColuna, filtro, this.ParametrosSql));
            return this;
        }

        public SqlTextBuilder ConcatenarAndCondicao(string nomeColuna, object valor, string operador = "=")
        {
            ConcatenarAnd(SqlHelper.ToSqlWhere(nomeColuna, valor, operador, this.ParametrosSql, false));
            return this;
        }

        public SqlTextBuilder ConcatenarAndCondicao(string nomeColuna, DateTime? data, string operador = "=", bool dataFinalSomarMaisUm = true)
        {
            ConcatenarAnd(SqlHelper.ToSqlWhere(nomeColuna, data, operador, this.ParametrosSql, dataFinalSomarMaisUm));
            return this;
        }

        public SqlTextBuilder ConcatenarAndCondicaoPeriodo(string nomeColuna, FiltroMaiorOuIgual<DateTime> inicio, FiltroMenorOuIgual<DateTime> fim, bool dataFinalSomarMaisUm = true)
        {
            ConcatenarAnd(SqlHelper.ToSqlWherePeriodo(nomeColuna, inicio, fim, this.ParametrosSql, dataFinalSomarMaisUm));
            return this;
        }

        public SqlTextBuilder ConcatenarAndCondicaoPeriodo(string nomeColuna, DateTime? dataInicial, DateTime? dataFinal, bool dataFinalSomarMaisUm = true)
        {
            ConcatenarAnd(SqlHelper.ToSqlWherePeriodo(nomeColuna, dataInicial, dataFinal, this.ParametrosSql, dataFinalSomarMaisUm));
            return this;
        }

        /// <summary>
        /// Integer-key forms of the same-line AND conditions.
        /// </summary>
        public SqlTextBuilder ConcatenarAndCondicaoOID(string nomeColuna, int oid)
        {
            ConcatenarAnd(SqlHelper.ToSqlWhereOID(nomeColuna, oid, this.ParametrosSql));
            return this;
        }

        public SqlTextBuilder ConcatenarAndCondicaoID(string nomeColuna, int id)
        {
            ConcatenarAnd(SqlHelper.ToSqlWhereID(nomeColuna, id, this.ParametrosSql));
            return this;
        }


        public SqlTextBuilder ConcatenarAndCondicaoIn(string nomeColuna, Array valor)
        {
            ConcatenarAnd(SqlHelper.ToSqlWhereIn(nomeColuna, valor, this.ParametrosSql));
            return this;
        }

        public SqlTextBuilder ConcatenarAndCondicaoIn<T>(string nomeColuna, List<T> valor)
        {
            ConcatenarAnd(SqlHelper.ToSqlWhereIn(nomeColuna, valor, this.ParametrosSql));
            return this;
        }

        /// <summary>
        /// NOT IN forms appended on the same line after AND.
        /// </summary>
        public SqlTextBuilder ConcatenarAndCondicaoNotIn(string nomeColuna, Array valor)
        {
            ConcatenarAnd(SqlHelper.ToSqlWhereNotIn(nomeColuna, valor, this.ParametrosSql));
            return this;
        }

        public SqlTextBuilder ConcatenarAndCondicaoNotIn<T>(string nomeColuna, List<T> valor)
        {
            ConcatenarAnd(SqlHelper.ToSqlWhereNotIn(nomeColuna, valor, this.ParametrosSql));
            return this;
        }


        /// <summary>
        /// Hierarchy range appended on the same line after a space and AND.
        /// </summary>
        public SqlTextBuilder ConcatenarAndCondicaoFaixaHierarquia(string nomeColuna, string hierarquiaInicio, string hierarquiaFim)
        {
            ConcatenarAnd(SqlHelper.ToSqlWhereFaixaHierarquia(nomeColuna, hierarquiaInicio, hierarquiaFim, this.ParametrosSql));
            return this;
        }
    }
}
