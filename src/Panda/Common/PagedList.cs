/*
 * Pages a query into a PagedList carrying the page number, size, total count and items. The
 * IEnumerable overload wraps the source with AsQueryable and reuses the same logic, so an
 * in-memory source is enumerated once for the page and again for the count.
 */
namespace Panda.Common;

public class PagedList<T>
{
    public int PageIndex { get; set; }
    public int PageSize { get; set; }
    public int TotalCount { get; set; }
    public List<T> List { get; set; } = new List<T>();
}

public static class PagedListExtensions
{
    /// <summary>
    /// 分页（pageSize小于等于0时返回全部）
    /// </summary>
    public static PagedList<T> ToPagedList<T>(this IQueryable<T> query, int pageIndex, int pageSize)
    {
        if (pageIndex < 1) pageIndex = 1;
        // Page 3 of size 10 skips 20 and takes 10. Because pageIndex was raised to at least 1,
        // Skip never gets a negative count.
        var list = pageSize > 0 ? query.Skip((pageIndex - 1) * pageSize).Take(pageSize).ToList() : query.ToList();
        // With paging on, the total comes from a second Count over the unpaged query. Otherwise it
        // is the size of the loaded list.
        return new PagedList<T> { PageIndex = pageIndex, PageSize = pageSize, TotalCount = pageSize > 0 ? query.Count() : list.Count, List = list };
    }

    public static PagedList<T> ToPagedList<T>(this IEnumerable<T> source, int pageIndex, int pageSize) => source.AsQueryable().ToPagedList(pageIndex, pageSize);
}
