// Replacement of the NickBuhro.Translit package, which NuGet does not serve: only the members ALDENO calls.
using System.Diagnostics.CodeAnalysis;
using System.Text;

namespace NickBuhro.Translit;

/// <summary>
/// Converts text between the Cyrillic and the Latin script, letter by letter, keeping the case of
/// each letter and leaving every other character as it is. A Cyrillic letter written with several
/// Latin letters (zh, kh, ts, ch, sh, shch, yo, yu, ya) is read back as that one letter.
/// </summary>
public static class Transliteration
{
    private static readonly Dictionary<char, string> CyrillicLetters = new()
    {
        ['а'] = "a", ['б'] = "b", ['в'] = "v", ['г'] = "g", ['д'] = "d", ['е'] = "e", ['ё'] = "yo",
        ['ж'] = "zh", ['з'] = "z", ['и'] = "i", ['й'] = "y", ['к'] = "k", ['л'] = "l", ['м'] = "m",
        ['н'] = "n", ['о'] = "o", ['п'] = "p", ['р'] = "r", ['с'] = "s", ['т'] = "t", ['у'] = "u",
        ['ф'] = "f", ['х'] = "kh", ['ц'] = "ts", ['ч'] = "ch", ['ш'] = "sh", ['щ'] = "shch",
        ['ъ'] = "", ['ы'] = "y", ['ь'] = "", ['э'] = "e", ['ю'] = "yu", ['я'] = "ya",
        ['і'] = "i", ['ї'] = "yi", ['є'] = "ye", ['ґ'] = "g", ['ў'] = "u",
    };

    // Longest first, so that "shch" is read before "sh" and "sh" before "s".
    private static readonly (string Latin, string Cyrillic)[] LatinLetters =
    [
        ("shch", "щ"),
        ("zh", "ж"), ("kh", "х"), ("ts", "ц"), ("ch", "ч"), ("sh", "ш"),
        ("yo", "ё"), ("yu", "ю"), ("ya", "я"),
        ("a", "а"), ("b", "б"), ("c", "к"), ("d", "д"), ("e", "е"), ("f", "ф"), ("g", "г"),
        ("h", "х"), ("i", "и"), ("j", "дж"), ("k", "к"), ("l", "л"), ("m", "м"), ("n", "н"),
        ("o", "о"), ("p", "п"), ("q", "к"), ("r", "р"), ("s", "с"), ("t", "т"), ("u", "у"),
        ("v", "в"), ("w", "в"), ("x", "кс"), ("z", "з"),
    ];

    private const string LatinVowels = "aeiouy";

    /// <summary>
    /// Writes the Cyrillic letters of <paramref name="text"/> in Latin ones; the hard and soft
    /// signs are dropped. A null text is given back as it is.
    /// </summary>
    [return: NotNullIfNotNull(nameof(text))]
    public static string? CyrillicToLatin(string? text, Language language = Language.Unknown)
    {
        if (text is null)
        {
            return null;
        }

        var result = new StringBuilder(text.Length);
        for (var i = 0; i < text.Length; i++)
        {
            var letter = text[i];
            if (!CyrillicLetters.TryGetValue(char.ToLowerInvariant(letter), out var latin))
            {
                result.Append(letter);
                continue;
            }

            result.Append(char.IsUpper(letter) ? MatchUpperCase(latin, text, i, i) : latin);
        }

        return result.ToString();
    }

    /// <summary>
    /// Writes the Latin letters of <paramref name="text"/> in Cyrillic ones. A lone "y" is read as
    /// "ы" after a consonant and as "й" elsewhere. A null text is given back as it is.
    /// </summary>
    [return: NotNullIfNotNull(nameof(text))]
    public static string? LatinToCyrillic(string? text, Language language = Language.Unknown)
    {
        if (text is null)
        {
            return null;
        }

        var result = new StringBuilder(text.Length);
        var i = 0;
        while (i < text.Length)
        {
            var letter = text[i];
            var cyrillic = ReadLatinLetter(text, i, out var length);
            if (cyrillic is null)
            {
                result.Append(letter);
                i++;
                continue;
            }

            result.Append(char.IsUpper(letter) ? MatchUpperCase(cyrillic, text, i, i + length - 1) : cyrillic);
            i += length;
        }

        return result.ToString();
    }

    private static string? ReadLatinLetter(string text, int index, out int length)
    {
        foreach (var (latin, cyrillic) in LatinLetters)
        {
            if (index + latin.Length <= text.Length
                && string.Compare(text, index, latin, 0, latin.Length, StringComparison.OrdinalIgnoreCase) == 0)
            {
                length = latin.Length;
                return cyrillic;
            }
        }

        length = 1;
        if (char.ToLowerInvariant(text[index]) != 'y')
        {
            return null;
        }

        var afterConsonant = index > 0
            && char.IsAsciiLetter(text[index - 1])
            && !LatinVowels.Contains(char.ToLowerInvariant(text[index - 1]));
        return afterConsonant ? "ы" : "й";
    }

    /// <summary>
    /// An upper-case letter written with several letters is all capitals inside a word in
    /// capitals ("ЩИ" -> "SHCHI") and capitalised otherwise ("Щи" -> "Shchi").
    /// </summary>
    private static string MatchUpperCase(string letters, string text, int firstIndex, int lastIndex)
    {
        if (letters.Length <= 1)
        {
            return letters.ToUpperInvariant();
        }

        var next = lastIndex + 1 < text.Length ? text[lastIndex + 1] : '\0';
        var previous = firstIndex > 0 ? text[firstIndex - 1] : '\0';
        var inCapitals = char.IsUpper(next) || (!char.IsLetter(next) && char.IsUpper(previous));
        return inCapitals
            ? letters.ToUpperInvariant()
            : char.ToUpperInvariant(letters[0]) + letters[1..];
    }
}
