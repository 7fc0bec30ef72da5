/*
 * Paging envelope combining page position and size, totals, string-keyed search and sort terms,
 * and an untyped data payload.
 */
using System.Collections.Generic;

namespace Telvevan.FibroViewLite.ViewModels
{
    public class PageRequestViewModel
    {
        // 页面索引
        public int PageIndex { get; set; }

        // 页面大小
        public int PageSize { get; set; }

        // 总记录数
        public int TotalCount { get; set; }

        // 总页数
        public int TotalPage { get; set; }

        // 搜索项
        public Dictionary<string, string> Search { get; set; }

        // 排序项
        public Dictionary<string, string> OrderBy { get; set; }

        // 查询对象
        public object Data { get; set; }
    }
}
