/*
 * Adds Where filters of the form x => x.Property OP value, where the property is named by a string
 * at run time. Each method builds the lambda as an expression tree and passes it to
 * Queryable.Where, so the query provider translates it and execution is deferred. The equality
 * methods use the value with its own runtime type, while the ordering methods first convert the
 * value to the property's type.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using Enterprise.Utils;

namespace Enterprise.DB;

/// <summary>
/// Classe de extensão de queries simples do tipo [propriedade] OPERADOR [valor]
/// </summary>
public static class IQueryableExtensions
{
    public static IQueryable<T> WhereEqual<T>(this IQueryable<T> source, string propertyName, object value)
    {
        var parameter = Expression.Parameter(typeof(T), "x");
        // Expression.Property throws ArgumentException when T has no property or field with that
        // name, so a misspelled name fails here rather than in the query.
        var propertyAccess = Expression.Property(parameter, propertyName);
        // The constant takes the runtime type of value, and Expression.Equal requires compatible
        // operand types, so an int passed for a long or int? property throws
        // InvalidOperationException here.
        var constantValue = Expression.Constant(value);
        var equality = Expression.Equal(propertyAccess, constantValue);
        var lambda = Expression.Lambda<Func<T, bool>>(equality, parameter);
        // Where is applied to the IQueryable, not to IEnumerable, so the filter stays an
        // expression that the provider can translate.
        return source.Where(lambda);
    }

    public static IQueryable<T> WhereNotEqual<T>(this IQueryable<T> source, string propertyName, object value)
    {
        var parameter = Expression.Parameter(typeof(T), "x");
        var propertyAccess = Expression.Property(parameter, propertyName);
        var constantValue = Expression.Constant(value);
        var notEquality = Expression.NotEqual(propertyAccess, constantValue);
        var lambda = Expression.Lambda<Func<T, bool>>(notEquality, parameter);
        return source.Where(lambda);
    }

    public static IQueryable<T> WhereGreatherThan<T>(this IQueryable<T> source, string propertyName, object value)
    {
        var parameter = Expression.Parameter(typeof(T), "x");
        var propertyAccess = Expression.Property(parameter, propertyName);
        // Converting to the property's type lets an int value be compared with a long or nullable
        // property, which Equal above does not do.
        var constantValue = Expression.Convert(Expression.Constant(value), propertyAccess.Type);
        var equality = Expression.GreaterThan(propertyAccess, constantValue);
        var lambda = Expression.Lambda<Func<T, bool>>(equality, parameter);
        return source.Where(lambda);
    }
    
    public static IQueryable<T> WhereGreatherThanOrEqual<T>(this IQueryable<T> source, string propertyName, object value)
    {
        var parameter = Expression.Parameter(typeof(T), "x");
        var propertyAccess = Expression.Property(parameter, propertyName);
        var constantValue = Expression.Convert(Expression.Constant(value), propertyAccess.Type);
        var equality = Expression.GreaterThanOrEqual(propertyAccess, constantValue);
        var lambda = Expression.Lambda<Func<T, bool>>(equality, parameter);
        return source.Where(lambda);
    }
    
    public static IQueryable<T> WhereLessThan<T>(this IQueryable<T> source, string propertyName, object value)
    {
        var parameter = Expression.Parameter(typeof(T), "x");
        var propertyAccess = Expression.Property(parameter, propertyName);
        var constantValue = Expression.Convert(Expression.Constant(value), propertyAccess.Type);
        var equality = Expression.LessThan(propertyAccess, constantValue);
        var lambda = Expression.Lambda<Func<T, bool>>(equality, parameter);
        return source.Where(lambda);
    }
    
    public static IQueryable<T> WhereLessThanOrEqual<T>(this IQueryable<T> source, string propertyName, object value)
    {
        var parameter = Expression.Parameter(typeof(T), "x");
        var propertyAccess = Expression.Property(parameter, propertyName);
        var constantValue = Expression.Convert(Expression.Constant(value), propertyAccess.Type);
        var equality = Expression.LessThanOrEqual(propertyAccess, constantValue);
        var lambda = Expression.Lambda<Func<T, bool>>(equality, parameter);
        return source.Where(lambda);
    }
}
