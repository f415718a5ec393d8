namespace ALDENO.Types;

/// <summary>
/// Only one member, so any ImageType value other than Avatar is undefined.
/// </summary>
public enum ImageType
{
    Avatar
}
