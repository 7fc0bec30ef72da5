using System.Collections.Generic;

namespace Telvevan.Core.Pagination
{
    /// <summary>One page of a query: its rows, the page index (from 0), the page count and the row count.</summary>
    public class PaginationResponse<T>
    {
        public IEnumerable<T> Data { get; set; }
        public int PageIndex { get; set; }
        public int PageCount { get; set; }
        public int ItemsCount { get; set; }
    }

    public static class PaginationExtension
    {
        /// <summary>
        /// Pages <paramref name="sql"/> (which must be ordered) with LIMIT/OFFSET for a result of
        /// <paramref name="total"/> rows. Page indexes count from 0; an index past the last page gives the last page.
        /// The response's Data is left for the caller to fill from <paramref name="pagingSql"/>.
        /// </summary>
        public static PaginationResponse<T> GetPagedSql<T>(string sql, int total, int pageSize, int pageIndex, out string pagingSql)
        {
            var response = new PaginationResponse<T> { ItemsCount = total };
            if (pageSize <= 0)
            {
                response.PageCount = 1;
                pagingSql = sql;
                return response;
            }

            response.PageCount = (total + pageSize - 1) / pageSize;
            response.PageIndex = pageIndex < 0 ? 0 : pageIndex >= response.PageCount ? System.Math.Max(response.PageCount - 1, 0) : pageIndex;
            pagingSql = $"{sql} LIMIT {pageSize} OFFSET {response.PageIndex * pageSize}";
            return response;
        }
    }
}
