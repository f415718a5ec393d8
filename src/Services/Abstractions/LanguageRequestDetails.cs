/*
 * Declares a positional record that groups the details of a language request into one value with
 * value-based equality.
 */
namespace ALDENO.Services.Abstractions;

/// <summary>
/// Every field except CanHelpTranslate may be null.
/// </summary>
public record LanguageRequestDetails(string? Language, string? Comment, string? ContactEmail, bool CanHelpTranslate, string? UiLanguage, string? Client, int? PlayerId, string? PlayerName);
