namespace Dyno.Database.Repositories;

/// <summary>
/// One page of results. Total counts every match before paging, so Total 101 with PageSize 50 gives
/// 3 pages.
/// </summary>
public class PagedResponse<T> where T : class
{
    public IEnumerable<T> Data { get; set; }
    public int Total { get; set; }
    public int Page { get; set; }
    public int PageSize { get; set; }
    public int NumberOfPages => (int)Math.Ceiling((decimal)Total / PageSize);
}
