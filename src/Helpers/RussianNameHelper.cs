using System;
using System.Collections.Generic;

namespace ALDENO.Helpers;

/// <summary>
/// Recognition of the Russian patronymic: full forms ending in -вич/-вна and the short forms
/// Ильич/Кузьмич/Фомич/Лукич/Саввич/Никитич and
/// Ильинична/Кузьминична/Фоминична/Лукинична/Саввична/Никитична.
/// </summary>
public static class RussianNameHelper
{
    /// <summary>
    /// Short forms lack the -вич/-вна ending, so they must be listed; matching ignores case, as the
    /// suffix checks do.
    /// </summary>
    private static readonly HashSet<string> ShortFormPatronymics = new(StringComparer.OrdinalIgnoreCase)
    {
        "Ильич", "Кузьмич", "Фомич", "Лукич", "Саввич", "Никитич",
        "Ильинична", "Кузьминична", "Фоминична", "Лукинична", "Саввична", "Никитична",
    };

    /// <summary>Full or short-form Russian patronymic, case-insensitive.</summary>
    public static bool IsPatronymic(string token) =>
        token.EndsWith("вич", StringComparison.OrdinalIgnoreCase)
        || token.EndsWith("вна", StringComparison.OrdinalIgnoreCase)
        || ShortFormPatronymics.Contains(token);
}
