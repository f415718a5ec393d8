using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using NickBuhro.Translit;
using ALDENO.Configuration;
using ALDENO.DataProviders.Models;
using ALDENO.Translations;
using ALDENO.Types;

namespace ALDENO.Helpers;

public static class Helper
{
    internal static TranslationBase GetTranslation(CultureInfo cultureInfo)
    {
        return new TranslationBase { CultureInfo = cultureInfo };
    }

    // Embedded bot assets (logo, rank icons) are compiled into the assembly as manifest
    // resources; hosts like the Worker have no wwwroot to read them from.
    internal static byte[] GetEmbeddedImage(string fileName)
    {
        var assembly = typeof(TranslationBase).Assembly;
        var resourceName = "ALDENO.Resources." + fileName;
        using (var stream = assembly.GetManifestResourceStream(resourceName)
               ?? throw new InvalidOperationException("Embedded image not found: " + resourceName))
        using (var ms = new MemoryStream())
        {
            stream.CopyTo(ms);
            return ms.ToArray();
        }
    }

    /// <summary>
    /// Formats name of Telegram user
    /// </summary>
    public static string CreateUserLink(long id, string name)
    {
        // The left-to-right marks around the name keep a right-to-left display name from
        // reordering the surrounding text; the name is HTML-encoded because the message is sent as
        // HTML.
        return $"<a href=\"tg://user?id={id}\">&#x200e;{HttpUtility.HtmlEncode(name)}&#x200e;</a>";
    }

    public static string FormatPlayerRating(this HandModel hand, int ratingDelta, bool noDecoration = false)
    {
        return FormatPlayerRating(hand.Rating, ratingDelta, hand.IsExternal, noDecoration);
    }

    public static string FormatPlayerRating(int rating, int ratingDelta, bool isExternal, bool noDecoration = false)
    {
        // External hands and a zero change show the bare rating with no bracketed delta.
        var formattedRatingDelta = ratingDelta == 0 || isExternal ? "" : " " + FormatRatingDelta(ratingDelta);
        return noDecoration ? $"{rating}{formattedRatingDelta}" : $"<b>{rating}</b>{formattedRatingDelta}";
    }

    public static string FormatRatingDelta(this int ratingDelta)
    {
        // For example, 12 gives "[+12↑]", -5 gives "[-5↓]" and 0 gives "[0]".
        return $"[{(ratingDelta > 0 ? "+" : "")}{ratingDelta}{(ratingDelta > 0 ? "↑" : ratingDelta == 0 ? "" : "↓")}]";
    }

    /// <summary>
    /// Length of the text as Telegram shows it: HTML tags removed and entities decoded.
    /// </summary>
    public static int VisibleLength(string text)
    {
        return HttpUtility.HtmlDecode(Regex.Replace(text, "<[^>]*>", string.Empty)).Length;
    }

    /// <summary>
    /// Message will be split in chunks not longer than given length. If a chunk contains a line break
    /// it ends after the last one and the next chunk starts with the following line.
    /// </summary>
    /// <param name="text">Message text to be split</param>
    /// <param name="maxLength">Max chunk length. If <see langword="null"/> then <see cref="AldenoConfiguration.MaxMessageLength"/> is used</param>
    /// <returns>List of chunks</returns>
    public static List<string> SplitLongMessage(string text, int? maxLength = null)
    {
        maxLength ??= AldenoConfiguration.MaxMessageLength;
        var parts = new List<string>();
        var i = 0;
        // Each pass emits one chunk of at most maxLength characters. When the window holds a
        // newline, the chunk ends just after the last one, so lines stay whole; otherwise it is
        // cut hard at maxLength.
        while (text.Length - i > maxLength)
        {
            var fragment = text.Substring(i, maxLength.Value);
            var lastNewline = fragment.LastIndexOf('\n');
            if (lastNewline != -1)
            {
                parts.Add(text.Substring(i, lastNewline + 1));
                i += lastNewline + 1;
            }
            else
            {
                parts.Add(text.Substring(i, maxLength.Value));
                i += maxLength.Value;
            }
        }

        // The tail that fits is added once; empty text yields an empty list.
        if (i < text.Length)
        {
            parts.Add(text.Substring(i));
        }

        return parts;
    }

    /// <param name="ids">ID of Telegram entities</param>
    /// <returns>Link to post at Telegram Group</returns>
    public static string CreatePostLink(TelegramIds ids)
    {
        if (!ids.MessageId.HasValue)
        {
            throw new ArgumentNullException(nameof(ids), $"{nameof(ids.MessageId)} is mandatory.");
        }

        var modifiedGroupId = ids.ChatId.ToString().Replace("-100", "");
        var modifiedTopicPart = ids.TopicId != null ? $"{ids.TopicId}/" : "";
        var messageIdPart = ids.MessageId;
        return string.Format("https://t.me/c/{0}/{1}{2}", modifiedGroupId, modifiedTopicPart, messageIdPart);
    }

    /// <summary>
    /// Assuming 3 variants of the same number. E.g: 4 очка | 5 очков | 22 очка | 23 очка
    /// </summary>
    /// <param name="number">The number</param>
    /// <param name="nominative">Nominative variant</param>
    /// <param name="plural">Plural variant</param>
    /// <param name="genitive">Genitive variant. Will be ignored if <see langword="null"/></param>
    /// <returns>Right word variant for the given number</returns>
    public static string NumDeclension(int number, string nominative, string plural, string genitive = null)
    {
        if (string.IsNullOrEmpty(genitive))
        {
            // Without a genitive form only 1 is singular; 21 and even -1 get the plural.
            return number == 1 ? nominative : plural;
        }

        var variants = new[] { nominative, genitive, plural };
        // Teens 5–19 (by the last two digits) always take the plural. Otherwise the last digit
        // picks the form: 1 gives nominative, 2–4 give genitive, and 0 or 5–9 give plural. For
        // example, 22 gives genitive and 111 gives plural.
        var index = number % 100 > 4 && number % 100 < 20 ? 2 : new[] { 2, 0, 1, 1, 1, 2 }[(number % 10 < 5) ? number % 10 : 5];
        return variants[index];
    }

    public static bool TryParseCallbackLink(this string data, string prefix, out string value)
    {
        value = null;

        // Data must be exactly prefix_value; a value that itself contains an underscore splits
        // into too many parts and is rejected.
        var args = data.Split('_');
        if (args.Length != 2 || !prefix.Equals(args[0], StringComparison.Ordinal))
        {
            return false;
        }

        value = args[1];
        return true;
    }

    public static bool TryParseCallbackLink(this string data, string prefix, out int value)
    {
        value = -1;

        if (!TryParseCallbackLink(data, prefix, out string stringValue))
        {
            return false;
        }

        // On a failed parse the int out value is left as whatever int.TryParse set, not -1.
        if (!int.TryParse(stringValue, out value))
        {
            return false;
        }

        return true;
    }

    public static bool TryParseCallbackLink<TResult1>(this string data, string prefix, out TResult1 value1)
        where TResult1 : struct
    {
        value1 = default;

        if (!TryParseCallbackLink(data, prefix, out string value1String))
        {
            return false;
        }

        if (!TryParseObject<TResult1>(value1String, out value1))
        {
            return false;
        }

        return true;
    }

    public static bool TryParseCallbackLink<TResult2>(this string data, string prefix, out int value1, out TResult2 value2)
        where TResult2 : struct
    {
        value1 = -1;
        value2 = default;

        // The arity overloads each demand an exact part count, so a callback built for one shape
        // never matches another.
        var args = data.Split('_');
        if (args.Length != 3 || !prefix.Equals(args[0], StringComparison.Ordinal))
        {
            return false;
        }

        if (!int.TryParse(args[1], out value1))
        {
            return false;
        }

        if (!TryParseObject(args[2], out value2))
        {
            return false;
        }

        return true;
    }

    public static bool TryParseCallbackLink<TResult2, TResult3>(
        string data,
        string prefix,
        out int value1,
        out TResult2 value2, out TResult3 value3)
        where TResult2 : struct
        where TResult3 : struct
    {
        value1 = -1;
        value2 = default;
        value3 = default;

        var args = data.Split('_');
        if (args.Length != 4 || !prefix.Equals(args[0], StringComparison.Ordinal))
        {
            return false;
        }

        if (!int.TryParse(args[1], out value1))
        {
            return false;
        }

        if (!TryParseObject(args[2], out value2))
        {
            return false;
        }

        if (!TryParseObject(args[3], out value3))
        {
            return false;
        }

        return true;
    }

    public static bool TryParseCallbackLink<TResult1, TResult2, TResult3>(
        string data,
        string prefix,
        out TResult1 value1,
        out TResult2 value2,
        out TResult3 value3)
        where TResult1 : struct
        where TResult2 : struct
        where TResult3 : struct
    {
        value1 = default;
        value2 = default;
        value3 = default;

        var args = data.Split('_');
        if (args.Length != 4 || !prefix.Equals(args[0], StringComparison.Ordinal))
        {
            return false;
        }

        if (!TryParseObject<TResult1>(args[1], out value1))
        {
            return false;
        }

        if (!TryParseObject(args[2], out value2))
        {
            return false;
        }

        if (!TryParseObject(args[3], out value3))
        {
            return false;
        }

        return true;
    }

    private static bool TryParseObject<TResult>(String value, out TResult result)
        where TResult : struct
    {
        result = default;
        // Types that are not int, enum or bool fall to the last case, whose string cast succeeds
        // only for string, which cannot meet the struct constraint.
        switch (typeof(TResult))
        {
            case var _ when typeof(TResult) == typeof(int):
                if (int.TryParse(value, out var intResult))
                {
                    result = (TResult)(Object)intResult;
                }
                else
                {
                    return false;
                }

                break;
            case var _ when typeof(TResult).IsEnum:
                // Enum parsing ignores case and also accepts numeric text, even numbers that match
                // no named member.
                if (Enum.TryParse(value, true, out TResult enumResult))
                {
                    result = enumResult;
                }
                else
                {
                    return false;
                }

                break;
            case var _ when typeof(TResult) == typeof(bool):
                if (bool.TryParse(value, out var boolResult))
                {
                    result = (TResult)(Object)boolResult;
                }
                else
                {
                    return false;
                }

                break;
            case var _:
                result = (TResult)(Object)value;
                break;
        }

        return true;
    }

    public static string CreateChatLink(this string url, string title)
    {
        if (title is null)
        {
            title = "[UNTITLED]";
        }
        if (url is null)
        {
            return HttpUtility.HtmlEncode(title);
        }

        return $"<a href=\"{HttpUtility.HtmlEncode(url)}\">{HttpUtility.HtmlEncode(title)}</a>";
    }

    /// <summary>
    /// Encodes text as URL-safe Base64 without padding.
    /// </summary>
    public static string ToBase64Url(string plainText)
    {
        // Base64 padding is trimmed, so the output length is not a multiple of four; FromBase64Url
        // restores it.
        return Convert.ToBase64String(Encoding.UTF8.GetBytes(plainText))
            .Replace("+", "-")
            .Replace("/", "_")
            .TrimEnd('=');
    }

    public static string FromBase64Url(string base64Url)
    {
        string padded = base64Url.Replace("-", "+").Replace("_", "/");
        // A length remainder of 1 cannot come from valid Base64 and is left for
        // Convert.FromBase64String to reject.
        switch (padded.Length % 4) {
            case 2: padded += "=="; break;
            case 3: padded += "="; break;
            // intentionally no default
        }

        byte[] bytes = Convert.FromBase64String(padded);
        return Encoding.UTF8.GetString(bytes);
    }

    /// <summary>
    /// Converts plain text to MySQL full-text BOOLEAN MODE search pattern.
    /// Each word is added as is and with a trailing wildcard (*), both with raised relevance (&gt;),
    /// followed by its transliteration variants (cyrillic &lt;=&gt; latin), also as is and with
    /// a trailing wildcard, with lowered relevance (&lt;), e.g.
    /// <code>"word" -> "&gt;word &gt;word* &lt;variant &lt;variant*"</code>.
    /// </summary>
    public static string CreateMultilanguageSearchPattern(string query)
    {
        // BOOLEAN MODE has special chars: + - > < ( ) ~ * "
        // strip anything that isn't a letter/digit/underscore/space
        // Cyrillic chars are categorised as 'Ll/Lu/Lt', ASCII 'Ll+Lu', so \w handles both languages.
        // N.B. replace with EMPTY string (NOT a space): punctuation glued to a word (e.g. a '-' hyphen)
        // must leave the word WHOLE instead of splitting it in two.
        query = Regex.Replace(query, @"[^\w ]", "");

        // Splitting only on spaces means tabs or newlines kept by \w filtering are not separators,
        // but they are removed earlier because they are neither word characters nor a space.
        var words = query.Split(' ', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
        // Four tokens per word assume one variant; a word with both variants yields six, and the
        // list simply grows.
        var tokens = new List<string>(words.Length * 4);
        foreach (var word in words)
        {
            tokens.Add(">" + word);
            tokens.Add(">" + word + "*");
            // variants in the other script (cyr->lat and lat->cyr)
            foreach (var variant in TransliterationVariants(word))
            {
                // prefixed "<": the variant ranks lower than the original word
                tokens.Add("<" + variant);
                tokens.Add("<" + variant + "*");
            }
        }

        // An empty or all-punctuation query gives an empty pattern.
        return string.Join(" ", tokens);
    }

    /// <summary>
    /// Yields the cross-script transliterations of <paramref name="value"/> (cyrillic -> latin
    /// and latin -> cyrillic), each only when it differs from the original.
    /// </summary>
    public static IEnumerable<string> TransliterationVariants(string value)
    {
        // cyrillic -> latin
        var latin = Transliteration.CyrillicToLatin(value, Language.Unknown);
        // Only a spelling that differs from the input is yielded, so pure digits or underscores
        // add no variants and a word never repeats itself.
        if (latin != value)
        {
            yield return latin;
        }

        // latin -> cyrillic
        var cyrillic = Transliteration.LatinToCyrillic(value, Language.Unknown);
        // Both directions run on every word; a mixed-script word may yield two variants.
        if (cyrillic != value)
        {
            yield return cyrillic;
        }
    }
}
