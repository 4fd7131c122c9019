using System.Collections.Generic;

namespace Enterprise.DB.Utils
{
    /// <summary>
    /// Uma página de resultados de uma consulta paginada.
    /// </summary>
    public class PagedResult<T>
    {
        /// <summary>
        /// Número da página devolvida.
        /// </summary>
        public int ActualPage { get; set; }

        /// <summary>
        /// Total de páginas da consulta.
        /// </summary>
        public int PageCount { get; set; }

        /// <summary>
        /// Tamanho da página (registros por página).
        /// </summary>
        public int PageSize { get; set; }

        /// <summary>
        /// Total de registros da consulta (todas as páginas).
        /// </summary>
        public int RowsCount { get; set; }

        /// <summary>
        /// Registros da página.
        /// </summary>
        public IList<T> Entities { get; set; } = new List<T>();

        /// <summary>
        /// Indica se a página trouxe algum registro.
        /// </summary>
        public bool HasEntities => Entities != null && Entities.Count > 0;
    }
}
