using Dyno.Database.Entities;

namespace Dyno.Database.Repositories
{
    /// <summary>
    /// Query options for paged lists. Page is 1-based, so page 1 starts at item 0.
    /// </summary>
    public class Request
    {
        public string? Filter { get; set; } = null;
        public string? OrderBy { get; set; } = null;
        public bool Descending { get; set; } = false;
        public int Page { get; set; } = 1;
        public int PageSize { get; set; } = 50;
    }
}
