/*
 * Assembles a SQL query from separate clause fragments (WITH, SELECT, FROM, WHERE, GROUP BY,
 * HAVING, ORDER BY) plus an optional list of named parameters, then runs it through ExecutarSQL.
 * Each Add method appends to its own clause string and adds the keyword only to the first fragment
 * of that clause. ToString joins the non-empty clauses in a fixed order, whatever order the Add
 * calls came in. The AddWhereCondicao overloads get a condition string from SqlHelper, passing it
 * the builder's parameter list, and feed the result to AddWhereAnd. The BuscarDados methods render
 * the text at call time and pass it with the parameters to ExecutarSQL.
 */
using Enterprise.Datasets.Lib;
using GalraRo.Core;
using Npgsql;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Data.SqlClient;

namespace Enterprise.DB
{
    public class SqlQueryBuilder
    {
        public string Texto => ToString();
        /// <summary>
        /// Returns an empty string when the list was never created or holds no items, so
        /// MontarDeclaracaoParametros only ever sees a non-empty list.
        /// </summary>
        public string DeclaracaoParametros => _ParametrosSql?.Count > 0 ? ExecutarSQLExtensions.MontarDeclaracaoParametros(_ParametrosSql) : "";
        /// <summary>
        /// When true, ParametrosSql returns null and AddParametro does nothing; it is set only
        /// through the constructor.
        /// </summary>
        protected bool _DesativarParametros { get; set; }

        /// <summary>
        /// Creates the list on first read and keeps it, so later reads and SqlHelper calls share
        /// one instance. When parameters are disabled it returns null, and that null is what the
        /// AddWhereCondicao overloads pass to SqlHelper.
        /// </summary>
        public List<ParametroSQL> ParametrosSql => !_DesativarParametros ? _ParametrosSql ?? (_ParametrosSql = new List<ParametroSQL>()) : null;
        /// <summary>
        /// Stays null until ParametrosSql is read; the execution methods pass this field directly,
        /// so a query built without parameters sends null rather than an empty list.
        /// </summary>
        protected List<ParametroSQL> _ParametrosSql { get; set; }
        /// <summary>
        /// The clause fields start as null and become empty strings after Limpar; every check below
        /// treats both the same way.
        /// </summary>
        protected string _Select { get; set; }

        protected string _From { get; set; }

        protected string _Where { get; set; }

        protected string _GroupBy { get; set; }

        protected string _Having { get; set; }

        protected string _OrderBy { get; set; }

        protected string _With { get; set; }

        public SqlQueryBuilder()
        {
        }

        public SqlQueryBuilder(bool desativarParametros)
        {
            _DesativarParametros = desativarParametros;
        }

        public SqlQueryBuilder AddSelect(string texto, bool mesmaLinha = false)
        {
            if (!string.IsNullOrEmpty(texto))
            {
                // The keyword is added only while the clause is still empty and the fragment does
                // not already begin with it, ignoring case and leading whitespace. For example,
                // AddSelect("id") followed by AddSelect(", nome") gives "SELECT id" then ", nome"
                // on a new line.
                if (string.IsNullOrWhiteSpace(_Select) && !texto.TrimStart().StartsWith("SELECT ", StringComparison.InvariantCultureIgnoreCase))
                {
                    // With mesmaLinha a leading space comes before the keyword, so the fragment
                    // can follow earlier text on the same line without running into it.
                    texto = texto.InserirNoInicioMantendoIdentacao((mesmaLinha ? " " : "") + "SELECT ");
                }

                // Later fragments start on a new line unless mesmaLinha is set, in which case they
                // are concatenated directly with no separator.
                _Select = _Select + (!string.IsNullOrEmpty(_Select) && !mesmaLinha ? Environment.NewLine : "") + texto;
            }
            return this;
        }

        /// <summary>
        /// Same rule as AddSelect, applied to the FROM clause.
        /// </summary>
        public SqlQueryBuilder AddFrom(string texto, bool mesmaLinha = false)
        {
            if (!string.IsNullOrEmpty(texto))
            {
                if (string.IsNullOrWhiteSpace(_From) && !texto.TrimStart().StartsWith("FROM ", StringComparison.InvariantCultureIgnoreCase))
                {
                    texto = texto.InserirNoInicioMantendoIdentacao((mesmaLinha ? " " : "") + "FROM ");
                }

                _From = _From + (!string.IsNullOrEmpty(_From) && !mesmaLinha ? Environment.NewLine : "") + texto;
            }
            return this;
        }

        /// <summary>
        /// Same rule as AddSelect; it does not add AND, so a second fragment must bring its own
        /// connector or go through AddWhereAnd.
        /// </summary>
        public SqlQueryBuilder AddWhere(string texto, bool mesmaLinha = false)
        {
            if (!string.IsNullOrEmpty(texto))
            {
                if (string.IsNullOrWhiteSpace(_Where) && !texto.TrimStart().StartsWith("WHERE ", StringComparison.InvariantCultureIgnoreCase))
                {
                    texto = texto.InserirNoInicioMantendoIdentacao((mesmaLinha ? " " : "") + "WHERE ");
                }

                _Where = _Where + (!string.IsNullOrEmpty(_Where) && !mesmaLinha ? Environment.NewLine : "") + texto;
            }
            return this;
        }

        /// <summary>
        /// Whitespace-only text is ignored here, whereas AddWhere accepts it. The first condition
        /// goes through AddWhere without mesmaLinha, and later ones get an AND prefix: "a = 1" then
        /// "b = 2" becomes "WHERE a = 1" and "AND b = 2" on separate lines.
        /// </summary>
        public SqlQueryBuilder AddWhereAnd(string texto, bool mesmaLinha = false)
        {
            if (!string.IsNullOrWhiteSpace(texto))
            {
                if (string.IsNullOrWhiteSpace(_Where))
                {
                    AddWhere(texto);
                }
                else
                {
                    _Where = _Where + (!string.IsNullOrEmpty(_Where) && !mesmaLinha ? Environment.NewLine : "") + And(texto);
                }
            }
            return this;
        }

        /// <summary>
        /// Returns blank text unchanged and leaves text that already starts with "AND " alone, so a
        /// condition is never given a second AND.
        /// </summary>
        public string And(string texto)
        {
            if (string.IsNullOrWhiteSpace(texto) || texto.TrimStart().StartsWith("AND ", StringComparison.InvariantCultureIgnoreCase))
            {
                return texto;
            }
            else
            {
                return texto.InserirNoInicioMantendoIdentacao("AND ");
            }
        }

        public SqlQueryBuilder AddOrderBy(string texto, bool mesmaLinha = false)
        {
            if (!string.IsNullOrEmpty(texto))
            {
                // The text passes through RemoverEspacosDuplicados before the check, so the
                // two-word keyword is matched after that normalisation; the appended text itself
                // is left as given.
                if (string.IsNullOrWhiteSpace(_OrderBy) && !texto.TrimStart().RemoverEspacosDuplicados().StartsWith("ORDER BY ", StringComparison.InvariantCultureIgnoreCase))
                {
                    texto = texto.InserirNoInicioMantendoIdentacao((mesmaLinha ? " " : "") + "ORDER BY ");
                }

                _OrderBy = _OrderBy + (!string.IsNullOrEmpty(_OrderBy) && !mesmaLinha ? Environment.NewLine : "") + texto;
            }
            return this;
        }

        public SqlQueryBuilder AddGroupBy(string texto, bool mesmaLinha = false)
        {
            if (!string.IsNullOrEmpty(texto))
            {
                // Same two-word keyword handling as ORDER BY, applied to GROUP BY.
                if (string.IsNullOrWhiteSpace(_GroupBy) && !texto.TrimStart().RemoverEspacosDuplicados().StartsWith("GROUP BY ", StringComparison.InvariantCultureIgnoreCase))
                {
                    texto = texto.InserirNoInicioMantendoIdentacao((mesmaLinha ? " " : "") + "GROUP BY ");
                }

                _GroupBy = _GroupBy + (!string.IsNullOrEmpty(_GroupBy) && !mesmaLinha ? Environment.NewLine : "") + texto;
            }
            return this;
        }

        public SqlQueryBuilder AddHaving(string texto, bool mesmaLinha = false)
        {
            if (!string.IsNullOrEmpty(texto))
            {
                // Same rule as AddSelect, applied to the HAVING clause.
                if (string.IsNullOrWhiteSpace(_Having) && !texto.TrimStart().StartsWith("HAVING ", StringComparison.InvariantCultureIgnoreCase))
                {
                    texto = texto.InserirNoInicioMantendoIdentacao((mesmaLinha ? " " : "") + "HAVING ");
                }

                _Having = _Having + (!string.IsNullOrEmpty(_Having) && !mesmaLinha ? Environment.NewLine : "") + texto;
            }
            return this;
        }

        /// <summary>
        /// Same rule as AddSelect; the WITH clause is placed before SELECT when the query is
        /// rendered.
        /// </summary>
        public SqlQueryBuilder AddWith(string texto, bool mesmaLinha = false)
        {
            if (!string.IsNullOrEmpty(texto))
            {
                if (string.IsNullOrWhiteSpace(_With) && !texto.TrimStart().StartsWith("WITH ", StringComparison.InvariantCultureIgnoreCase))
                {
                    texto = texto.InserirNoInicioMantendoIdentacao((mesmaLinha ? " " : "") + "WITH ");
                }

                _With = _With + (!string.IsNullOrEmpty(_With) && !mesmaLinha ? Environment.NewLine : "") + texto;
            }
            return this;
        }

        /// <summary>
        /// Clears the list's items but keeps the list object, so a reference taken earlier from
        /// ParametrosSql still points to the builder's live list.
        /// </summary>
        public void Limpar()
        {
            _Select = "";
            _From = "";
            _Where = "";
            _GroupBy = "";
            _Having = "";
            _OrderBy = "";
            _With = "";

            _ParametrosSql?.Clear();
        }

        /// <summary>
        /// The clauses appear in a fixed order: WITH, SELECT, FROM, WHERE, GROUP BY, HAVING, ORDER
        /// BY. A newline goes only before a non-empty clause, or after WITH, so if SELECT is empty
        /// but FROM is not, the text begins with a newline.
        /// </summary>
        public override string ToString()
        {
            return
                (string.IsNullOrEmpty(_With) ? "" : _With + Environment.NewLine) +
                _Select +
                (string.IsNullOrEmpty(_From) ? "" : Environment.NewLine) +
                _From +
                (string.IsNullOrEmpty(_Where) ? "" : Environment.NewLine) +
                _Where +
                (string.IsNullOrEmpty(_GroupBy) ? "" : Environment.NewLine) +
                _GroupBy +
                (string.IsNullOrEmpty(_Having) ? "" : Environment.NewLine) +
                _Having +
                (string.IsNullOrEmpty(_OrderBy) ? "" : Environment.NewLine) +
                _OrderBy;
        }

        /// <summary>
        /// Each getter returns the raw clause text, including any keyword that was added. It
        /// returns null if nothing was added and Limpar was never called.
        /// </summary>
        public string GetSelect()
        {
            return _Select;
        }

        public string GetFrom()
        {
            return _From;
        }

        public string GetWhere()
        {
            return _Where;
        }

        public string GetGroupBy()
        {
            return _GroupBy;
        }

        public string GetHaving()
        {
            return _Having;
        }

        public string GetOrderBy()
        {
            return _OrderBy;
        }

        public string GetWith()
        {
            return _With;
        }

        /// <summary>
        /// The query is rendered from the current clauses on each call, so calling Add methods
        /// afterwards changes what the next call runs.
        /// </summary>
        public List<T> BuscarDados<T>(EnterpriseDBContext dbContext, bool usarConexaoTransacao = false, bool aplicarTrimEmStrings = false) where T : class, new()
        {
            return ExecutarSQL.ReadAsObject<T>(ToString(), dbContext, _ParametrosSql, usarConexaoTransacao, aplicarTrimEmStrings);
        }

        public List<object> BuscarDadosDinamicos(EnterpriseDBContext dbContext, bool usarConexaoTransacao = false, bool aplicarTrimEmStrings = false)
        {
            return ExecutarSQL.ReadAsDynamic(ToString(), dbContext, _ParametrosSql, usarConexaoTransacao, aplicarTrimEmStrings);
        }

        /// <summary>
        /// Paging is delegated to ExecutarSQL.RetornarPaginado along with the full rendered text
        /// and the page number and size.
        /// </summary>
        public Utils.PagedResult<T> BuscarDadosPaginados<T>(int numeroPagina, int tamanhoPagina, EnterpriseDBContext dbContext, bool usarConexaoTransacao = false, bool aplicarTrimEmStrings = false) where T : class, new()
        {
            return ExecutarSQL.RetornarPaginado<T>(ToString(), numeroPagina, tamanhoPagina, dbContext, _ParametrosSql, usarConexaoTransacao, aplicarTrimEmStrings);
        }

        public DataReaderMU BuscarDadosDataReaderMU(EnterpriseDBContext dbContext, bool usarConexaoTransacao = false)
        {
            return ExecutarSQL.RetornarDataReaderMU(ToString(), dbContext, _ParametrosSql, usarConexaoTransacao);
        }

        /// <summary>
        /// usarConexaoTransacao selects between the transaction-based reader and the plain one;
        /// both receive the same text and parameters.
        /// </summary>
        public DbDataReader BuscarDadosDataReader(EnterpriseDBContext dbContext, bool usarConexaoTransacao = false)
        {
            if (usarConexaoTransacao)
            {
                return ExecutarSQL.RetornarDataReaderViaTransacao(ToString(), dbContext, _ParametrosSql);
            }
            else
            {
                return ExecutarSQL.RetornarDataReader(ToString(), dbContext, _ParametrosSql);
            }
        }

        /// <summary>
        /// When parameters are disabled the call is silently ignored and the builder is still
        /// returned, so a chain of calls keeps working.
        /// </summary>
        public SqlQueryBuilder AddParametro(string nomeParametro, object valorParametro)
        {
            if (!_DesativarParametros)
            {
                ParametrosSql.Add(new ParametroSQL { Nome = nomeParametro, Valor = valorParametro });
            }

            return this;
        }

        /// <summary>
        /// Every AddWhereCondicao overload follows this pattern. SqlHelper builds the condition
        /// from the column and value and receives the shared parameter list. The result is then
        /// joined with AND, so a blank result adds nothing.
        /// </summary>
        public SqlQueryBuilder AddWhereCondicao(string nomeColuna, IFiltro filtro, bool mesmaLinha = false)
        {
            AddWhereAnd(SqlHelper.ToSqlWhere(nomeColuna, filtro, ParametrosSql), mesmaLinha);
            return this;
        }

        public SqlQueryBuilder AddWhereCondicao(string nomeColuna, object valor, string operador = "=", bool mesmaLinha = false)
        {
            AddWhereAnd(SqlHelper.ToSqlWhere(nomeColuna, valor, operador, ParametrosSql, false), mesmaLinha);
            return this;
        }

        /// <summary>
        /// dataFinalSomarMaisUm is passed through unchanged to SqlHelper.ToSqlWhere for the date
        /// case.
        /// </summary>
        public SqlQueryBuilder AddWhereCondicao(string nomeColuna, DateTime? data, string operador = "=", bool mesmaLinha = false, bool dataFinalSomarMaisUm = true)
        {
            AddWhereAnd(SqlHelper.ToSqlWhere(nomeColuna, data, operador, ParametrosSql, dataFinalSomarMaisUm), mesmaLinha);
            return this;
        }

        /// <summary>
        /// Both period bounds go into one SqlHelper call, so they form a single condition added
        /// through AddWhereAnd.
        /// </summary>
        public SqlQueryBuilder AddWhereCondicaoPeriodo(string nomeColuna, FiltroMaiorOuIgual<DateTime> inicio, FiltroMenorOuIgual<DateTime> fim, bool mesmaLinha = false, bool dataFinalSomarMaisUm = true)
        {
            AddWhereAnd(SqlHelper.ToSqlWherePeriodo(nomeColuna, inicio, fim, ParametrosSql, dataFinalSomarMaisUm), mesmaLinha);
            return this;
        }

        public SqlQueryBuilder AddWhereCondicaoPeriodo(string nomeColuna, DateTime? dataInicial, DateTime? dataFinal, bool mesmaLinha = false, bool dataFinalSomarMaisUm = true)
        {
            AddWhereAnd(SqlHelper.ToSqlWherePeriodo(nomeColuna, dataInicial, dataFinal, ParametrosSql, dataFinalSomarMaisUm), mesmaLinha);
            return this;
        }

        /// <summary>
        /// The OID and ID variants differ only in which SqlHelper method builds the condition.
        /// </summary>
        public SqlQueryBuilder AddWhereCondicaoOID(string nomeColuna, int oid, bool mesmaLinha = false)
        {
            AddWhereAnd(SqlHelper.ToSqlWhereOID(nomeColuna, oid, ParametrosSql), mesmaLinha);
            return this;
        }

        public SqlQueryBuilder AddWhereCondicaoID(string nomeColuna, int id, bool mesmaLinha = false)
        {
            AddWhereAnd(SqlHelper.ToSqlWhereID(nomeColuna, id, ParametrosSql), mesmaLinha);
            return this;
        }

        /// <summary>
        /// The Array and List&lt;T&gt; overloads of In and NotIn pass the collection on to
        /// SqlHelper as given.
        /// </summary>
        public SqlQueryBuilder AddWhereCondicaoIn(string nomeColuna, Array valor, bool mesmaLinha = false)
        {
            AddWhereAnd(SqlHelper.ToSqlWhereIn(nomeColuna, valor, ParametrosSql), mesmaLinha);
            return this;
        }

        public SqlQueryBuilder AddWhereCondicaoIn<T>(string nomeColuna, List<T> valor, bool mesmaLinha = false)
        {
            AddWhereAnd(SqlHelper.ToSqlWhereIn<T>(nomeColuna, valor, ParametrosSql), mesmaLinha);
            return this;
        }

        public SqlQueryBuilder AddWhereCondicaoNotIn(string nomeColuna, Array valor, bool mesmaLinha = false)
        {
            AddWhereAnd(SqlHelper.ToSqlWhereNotIn(nomeColuna, valor, ParametrosSql), mesmaLinha);
            return this;
        }

        public SqlQueryBuilder AddWhereCondicaoNotIn<T>(string nomeColuna, List<T> valor, bool mesmaLinha = false)
        {
            AddWhereAnd(SqlHelper.ToSqlWhereNotIn<T>(nomeColuna, valor, ParametrosSql), mesmaLinha);
            return this;
        }

        /// <summary>
        /// The two hierarchy bounds are passed as strings to SqlHelper.ToSqlWhereFaixaHierarquia,
        /// which returns one condition.
        /// </summary>
        public SqlQueryBuilder AddWhereCondicaoFaixaHierarquia(string nomeColuna, string hierarquiaInicio, string hierarquiaFim, bool mesmaLinha = false)
        {
            AddWhereAnd(SqlHelper.ToSqlWhereFaixaHierarquia(nomeColuna, hierarquiaInicio, hierarquiaFim, ParametrosSql), mesmaLinha);
            return this;
        }
    }
}
