namespace ALDENO.DataProviders.Abstractions;

/// <summary>
/// The entity sets behind the sitemap.
/// </summary>
public interface ISitemapRepository
{
    /// <summary>
    /// All entity sets, gathered in one call.
    /// </summary>
    Task<Sitemap> GetSitemapAsync(CancellationToken cancellationToken = default);
}
