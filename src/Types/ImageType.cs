namespace ALDENO.Types;

/// <summary>
/// Kind of a stored player image: the Telegram avatar or an uploaded photo.
/// </summary>
public enum ImageType
{
    Avatar,
    Photo
}
