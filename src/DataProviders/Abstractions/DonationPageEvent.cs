namespace ALDENO.DataProviders.Abstractions;

/// <summary>
/// Which counter an instrumented donation-page interaction bumps.
/// </summary>
public enum DonationPageEvent
{
    /// <summary>
    /// Counts a page view.
    /// </summary>
    View,
    /// <summary>
    /// Counts a click on the page.
    /// </summary>
    Click,
}
