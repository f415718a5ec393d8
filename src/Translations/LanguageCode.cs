/*
 * Members are spelled as two-letter lowercase language codes. en is 0 and the default.
 */
namespace ALDENO.Translations;

public enum LanguageCode
{
    en,
    ru,
    pl,
    ar,
    ka
}
