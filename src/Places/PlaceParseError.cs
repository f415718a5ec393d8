/*
 * Why a place parse failed; None, the default, marks no error.
 */
namespace ALDENO.Places;

public enum PlaceParseError
{
    None,
    UnsupportedLink,
    NotAPlace,
    LinkUnreachable,
}
