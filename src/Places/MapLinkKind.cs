/*
 * Four kinds a map link is sorted into; Unsupported is the default.
 */
namespace ALDENO.Places;

public enum MapLinkKind
{
    Unsupported,
    ShortLink,
    NotAPlace,
    Place,
}
