/*
 * Replaces SQL Server's OFFSET/FETCH paging with a ROW_NUMBER() subquery while EF Core
 * postprocesses a translated query. The factory keeps the two dependency objects it receives and,
 * for each query compilation, builds a postprocessor. That postprocessor runs the standard SQL
 * Server postprocessing first and then passes the result through OffsetParaRowNumberVisitor. The
 * visitor walks the tree and, after visiting each select's children, rewrites any SelectExpression
 * that has an Offset and is not DISTINCT. The rewrite produces an outer select over an inner
 * select that projects a row number, and the outer select filters on that number instead of
 * OFFSET.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using Microsoft.EntityFrameworkCore.Query;
using Microsoft.EntityFrameworkCore.Query.SqlExpressions;

#pragma warning disable EF1001 // API interna do EF Core (SqlServerQueryTranslationPostprocessor)

namespace Microsoft.EntityFrameworkCore.SqlServer.Query.Internal
{
    /// <summary>
    /// Paginação compatível com SQL Server 2008, que não tem OFFSET/FETCH: troca Skip/Take por ROW_NUMBER().
    /// Usada quando USANDO_SQLSERVER_2008=true, por ReplaceService&lt;IQueryTranslationPostprocessorFactory, ...&gt;.
    /// </summary>
    public class SqlServer2008QueryTranslationPostprocessorFactory : IQueryTranslationPostprocessorFactory
    {
        /// <summary>
        /// Taken once from dependency injection and passed unchanged to every postprocessor this
        /// factory creates.
        /// </summary>
        private readonly QueryTranslationPostprocessorDependencies _dependencies;
        private readonly RelationalQueryTranslationPostprocessorDependencies _relationalDependencies;

        public SqlServer2008QueryTranslationPostprocessorFactory(
            QueryTranslationPostprocessorDependencies dependencies,
            RelationalQueryTranslationPostprocessorDependencies relationalDependencies)
        {
            _dependencies = dependencies;
            _relationalDependencies = relationalDependencies;
        }

        /// <summary>
        /// Casts the context to SqlServerQueryCompilationContext, so any other context type throws
        /// InvalidCastException here. A new postprocessor is built on every call.
        /// </summary>
        public virtual QueryTranslationPostprocessor Create(QueryCompilationContext queryCompilationContext)
            => new SqlServer2008QueryTranslationPostprocessor(
                _dependencies,
                _relationalDependencies,
                (SqlServerQueryCompilationContext)queryCompilationContext);
    }

    /// <summary>
    /// Pós-processador do SQL Server que, ao final, reescreve os SELECT com OFFSET em ROW_NUMBER().
    /// </summary>
    public class SqlServer2008QueryTranslationPostprocessor : SqlServerQueryTranslationPostprocessor
    {
        public SqlServer2008QueryTranslationPostprocessor(
            QueryTranslationPostprocessorDependencies dependencies,
            RelationalQueryTranslationPostprocessorDependencies relationalDependencies,
            SqlServerQueryCompilationContext queryCompilationContext)
            : base(dependencies, relationalDependencies, queryCompilationContext)
        {
        }

        /// <summary>
        /// Order matters: the base SQL Server processing runs first, so the visitor sees the tree
        /// after that processing. A new visitor per call restarts the alias counter at _rn0.
        /// </summary>
        public override Expression Process(Expression query)
        {
            query = base.Process(query);

            return new OffsetParaRowNumberVisitor(RelationalDependencies.SqlExpressionFactory).Visit(query);
        }
    }

    /// <summary>
    /// SELECT ... ORDER BY o OFFSET x ROWS FETCH NEXT y ROWS ONLY vira
    /// SELECT [rn].colunas FROM (SELECT ..., ROW_NUMBER() OVER(ORDER BY o) AS [_NumeroLinha] FROM ...) AS [rn]
    /// WHERE [rn].[_NumeroLinha] > x AND [rn].[_NumeroLinha] &lt;= x + y ORDER BY [rn].[_NumeroLinha].
    /// O SELECT externo mantém o alias e os nomes das colunas do original, então quem o referencia não muda.
    /// </summary>
    internal class OffsetParaRowNumberVisitor : ExpressionVisitor
    {
        /// <summary>
        /// The outer WHERE and ORDER BY refer to the row number by this name, so it must not clash
        /// with an alias already projected by the select.
        /// </summary>
        private const string ColunaNumeroLinha = "_NumeroLinha";

        private readonly ISqlExpressionFactory _sqlExpressionFactory;
        /// <summary>
        /// Incremented once per converted select, so several conversions in one query get distinct
        /// inner aliases _rn0, _rn1 and so on.
        /// </summary>
        private int _contadorAlias;

        public OffsetParaRowNumberVisitor(ISqlExpressionFactory sqlExpressionFactory)
        {
            _sqlExpressionFactory = sqlExpressionFactory;
        }

        protected override Expression VisitExtension(Expression node)
        {
            switch (node)
            {
                // The query expression is rebuilt and the shaper is passed through untouched, so
                // only the SQL side is rewritten.
                case ShapedQueryExpression shapedQueryExpression:
                    return shapedQueryExpression.Update(
                        Visit(shapedQueryExpression.QueryExpression),
                        shapedQueryExpression.ShaperExpression);

                case SelectExpression selectExpression:
                    // Children are visited first, so subqueries with OFFSET are converted before
                    // this select is checked.
                    var visitado = (SelectExpression)base.VisitExtension(selectExpression);
                    // Selects without Offset are returned as visited, and DISTINCT selects keep
                    // their OFFSET unchanged.
                    return visitado.Offset == null || visitado.IsDistinct
                        ? visitado
                        : _Converter(visitado);

                default:
                    return base.VisitExtension(node);
            }
        }

        /// <summary>
        /// Example: Skip(20).Take(10) gives Offset 20 and Limit 10, so the outer filter keeps
        /// _NumeroLinha &gt; 20 AND &lt;= 30, which are rows 21 to 30 of the ordering. Take alone
        /// never reaches this method because its Offset is null.
        /// </summary>
        private SelectExpression _Converter(SelectExpression select)
        {
            var aliasInterno = $"_rn{_contadorAlias++}";
            var offset = select.Offset;
            var limit = select.Limit;

            // ROW_NUMBER() needs an ORDER BY. When the query has none, the constant (SELECT 1) is
            // used, and the rows are then numbered in no defined order.
            var ordenacoes = select.Orderings.Count > 0
                ? select.Orderings
                : new[] { new OrderingExpression(new SqlFragmentExpression("(SELECT 1)"), true) };

            // With no partition, numbering runs over the whole filtered result. The number column
            // takes the offset's type mapping.
            var numeroLinha = new RowNumberExpression(Array.Empty<SqlExpression>(), ordenacoes, offset.TypeMapping);

            // The inner projection keeps every original column under its original alias and
            // appends the row number as the last column.
            var projecoesInternas = select.Projection.ToList();
            projecoesInternas.Add(new ProjectionExpression(numeroLinha, ColunaNumeroLinha));

            // The inner select keeps the tables, WHERE, GROUP BY and HAVING. It gets no DISTINCT,
            // an empty ordering list and nulls in the paging slots, so paging happens only
            // outside. Tags are reused when already an IReadOnlySet, otherwise they are copied
            // into a HashSet.
            var selectInterno = new SelectExpression(
                aliasInterno,
                select.Tables,
                select.Predicate,
                select.GroupBy,
                select.Having,
                projecoesInternas,
                false,
                Array.Empty<OrderingExpression>(),
                null,
                null,
                null,
                select.Tags as IReadOnlySet<string> ?? new HashSet<string>(select.Tags),
                null);

            // The row number as seen from the outer select, through the inner alias, marked
            // non-nullable.
            var colunaNumeroLinha = new ColumnExpression(
                ColunaNumeroLinha, aliasInterno, numeroLinha.Type, numeroLinha.TypeMapping, false);

            // Each outer column points at the inner column with the same alias and is marked
            // nullable, so the outer projection shows the same aliases as the original select.
            var projecoesExternas = select.Projection
                .Select(p => new ProjectionExpression(
                    new ColumnExpression(p.Alias, aliasInterno, p.Expression.Type, p.Expression.TypeMapping, true),
                    p.Alias))
                .ToList();

            // A strict greater-than is used because ROW_NUMBER starts at 1. With Offset 0, rows
            // from 1 on are kept.
            SqlExpression predicado = _sqlExpressionFactory.GreaterThan(colunaNumeroLinha, offset);

            // Skip without Take leaves Limit null, so only the lower bound applies.
            if (limit != null)
            {
                // The upper bound offset + limit is computed in SQL from the same offset and limit
                // expressions.
                predicado = _sqlExpressionFactory.AndAlso(
                    predicado,
                    _sqlExpressionFactory.LessThanOrEqual(
                        colunaNumeroLinha,
                        _sqlExpressionFactory.Add(offset, limit)));
            }

            // The outer select reuses the original alias so enclosing expressions that refer to it
            // still resolve. It orders by the row number so the paged rows keep the original
            // order.
            return new SelectExpression(
                select.Alias,
                new TableExpressionBase[] { selectInterno },
                predicado,
                Array.Empty<SqlExpression>(),
                null,
                projecoesExternas,
                false,
                new[] { new OrderingExpression(colunaNumeroLinha, true) },
                null,
                null,
                null,
                select.Tags as IReadOnlySet<string> ?? new HashSet<string>(select.Tags),
                null);
        }
    }
}
