// Replacement of the NickBuhro.Translit package, which NuGet does not serve: only the members ALDENO calls.
namespace NickBuhro.Translit;

/// <summary>
/// The language whose spelling rules a transliteration follows.
/// </summary>
public enum Language
{
    /// <summary>
    /// No particular language: the Russian alphabet with the common letters of its neighbours.
    /// </summary>
    Unknown,
}
