namespace ALDENO.Actions;

using System.Collections.Generic;
using DataProviders.Models;
using Translations;

/// <summary>
/// Mail-merge field definitions for players, each mapped to (a) a printable label and
/// (b) a value getter against a <see cref="PlayerModel"/>.
/// </summary>
internal static class MergeFields
{
    /// <summary>
    /// Renders a merge-field value as body text. <c>bool</c>s read as passed/failed;
    /// everything else uses <c>ToString</c> with a localised empty placeholder.
    /// </summary>
    public static string FormatValue(object? value, TranslationBase translation) => value switch
    {
        null => translation.Merge_empty_value,
        bool b => b ? translation.IconSettingsPassed : translation.IconSettingsFailed,
        _ => value.ToString() ?? translation.Merge_empty_value,
    };

    /// <summary>
    /// Fields offered for template insertion, in this display order. The first argument is the key
    /// a template refers to, the second the label shown to the administrator. Each getter may
    /// return null, which FormatValue renders as the localised empty placeholder.
    /// </summary>
    public static readonly IReadOnlyList<MergeFieldDescriptor> Overridable =
    [
        new("TelegramUserId", "Telegram id", p => p.TelegramUserId),
        new("TelegramUsername", "Telegram username", p => p.TelegramUsername),
        new("RttfUserId", "RTTF id", p => p.RttfUserId),
        new("Name", "Name", p => p.Name),
        new("CustomName", "Custom name", p => p.CustomName),
        new("Email", "Email", p => p.Email),
    ];
}
