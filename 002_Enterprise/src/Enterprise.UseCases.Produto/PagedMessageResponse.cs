/*
 * Paging envelope returned by the legacy list endpoints. PesquisaProduto reads only Entities and
 * takes the first element.
 */
namespace Enterprise.UseCases.Produto
{
    public class PagedMessageResponse<T>
    {
        public int? ActualPage { get; set; }
        public T[]? Entities { get; set; }
        public bool? IsLastPage { get; set; }
        public int? PageCount { get; set; }
        public int? PageSize { get; set; }
        public int? RowsCount { get; set; }
        public int? StartIndex { get; set; }
    }
}
