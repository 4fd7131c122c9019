using System;
using System.Linq;

namespace Enterprise.DB.Utils
{
    /// <summary>
    /// Paginação de consultas (IQueryable) em <see cref="PagedResult{T}"/>.
    /// </summary>
    public static class Paging
    {
        /// <summary>
        /// Conta os registros da consulta e devolve apenas os da página pedida (a primeira página é 1).
        /// </summary>
        public static PagedResult<T> GetPaged<T>(this IQueryable<T> query, int page, int pageSize)
        {
            var result = new PagedResult<T>
            {
                ActualPage = page,
                PageSize = pageSize,
                RowsCount = query.Count()
            };

            result.PageCount = pageSize > 0 ? (int)Math.Ceiling((double)result.RowsCount / pageSize) : 0;

            var skip = Math.Max(page - 1, 0) * pageSize;
            result.Entities = query.Skip(skip).Take(pageSize).ToList();

            return result;
        }
    }
}
