using System;
using System.Linq;

namespace Telvevan.FibroViewLite.Data
{
    public static class PagingExtensions
    {
        /// <summary>
        /// One page of <paramref name="source"/>, with its row count and page count handed back. Page indexes count
        /// from 0; an index past the last page gives the last page.
        /// </summary>
        public static IQueryable<T> ForPage<T>(this IQueryable<T> source, int pageSize, int pageIndex, ref int count, ref int totalPage)
        {
            count = source.Count();
            if (pageSize <= 0)
            {
                totalPage = 1;
                return source;
            }

            totalPage = (count + pageSize - 1) / pageSize;
            pageIndex = Math.Max(0, Math.Min(pageIndex, totalPage - 1));
            return source.Skip(pageIndex * pageSize).Take(pageSize);
        }
    }
}
