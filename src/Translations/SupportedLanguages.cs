namespace ALDENO.Translations;

/// <summary>
/// The languages the bot speaks, one for each <see cref="LanguageCode"/> member, in that order.
/// </summary>
public static class SupportedLanguages
{
    /// <summary>
    /// Each language named in itself, so a user can find their own language whatever the current one.
    /// </summary>
    public static Dictionary<LanguageCode, string> GetNativeNames() => new()
    {
        [LanguageCode.en] = "English",
        [LanguageCode.ru] = "Русский",
        [LanguageCode.pl] = "Polski",
        [LanguageCode.ar] = "العربية",
        [LanguageCode.ka] = "ქართული",
    };

    /// <summary>
    /// Each language named in the language of the given translation.
    /// </summary>
    public static Dictionary<LanguageCode, string> GetNames(TranslationBase translation)
        => Enum.GetValues<LanguageCode>().ToDictionary(code => code, code => GetName(code, translation));

    public static string GetName(LanguageCode code, TranslationBase translation) => code switch
    {
        LanguageCode.en => translation.Language_En,
        LanguageCode.ru => translation.Language_Ru,
        LanguageCode.pl => translation.Language_Pl,
        LanguageCode.ar => translation.Language_Ar,
        LanguageCode.ka => translation.Language_Ka,
        _ => code.ToString()
    };
}
