namespace ALDENO.Pagination;

/// <summary>
/// One page of a paged list: the requested page, its size and, once counted, the total of items.
/// </summary>
public record PageInfo
{
    /// <summary>Requested page, starting at 1.</summary>
    public int CurrentPage { get; set; } = 1;

    /// <summary>Items on one page.</summary>
    public int PageSize { get; set; } = 10;

    /// <summary>Items in the whole list.</summary>
    public int TotalItems { get; set; }

    /// <summary>Index of the first item of the requested page.</summary>
    public int StartIndex => (CurrentPage - 1) * PageSize;

    /// <summary>Number of pages the items fill.</summary>
    public int TotalPages => PageSize > 0 ? (TotalItems + PageSize - 1) / PageSize : 0;

    /// <summary>The requested page clamped to the pages that exist.</summary>
    public int CurrentPageNormalized => Math.Max(1, Math.Min(CurrentPage, TotalPages));
}
