using ALDENO.DataProviders.Models;
using ALDENO.Types;

namespace ALDENO.Helpers;

/// <summary>
/// The path of a player's avatar, as a string.<br/>
/// </summary>
public static class AvatarPath
{
    /// <summary>
    /// The path of the avatar among a player's <paramref name="images"/>, or <c>null</c> when it<br/>
    /// has none.<br/>
    /// </summary>
    /// <param name="images">The player's images, any number of them.</param>
    /// <returns>The avatar's path, or <c>null</c> when there is none.</returns>
    public static string? FromImages(IEnumerable<ImageModel> images)
    {
        // Select takes a null list and gives null, so a player with no images, or with only images
        // of other types, has no path.
        ImageModel? avatar = Select(images);

        return avatar is null
            ? null
            : $"Images/avatar/{avatar.Name}";
    }

    /// <summary>
    /// The image which is the avatar: among <paramref name="images"/>, one which is<br/>
    /// an <see cref="ImageType.Avatar"/> or a <see cref="ImageType.Photo"/>, a photo<br/>
    /// if there is one, otherwise the first of them.<br/>
    /// </summary>
    /// <param name="images">The player's images, any number of them.</param>
    /// <returns>The avatar, or <c>null</c> when there is none.</returns>
    public static ImageModel? Select(IEnumerable<ImageModel>? images)
    {
        // OrderBy is stable and false sorts before true, so photos come first in their given
        // order; the first avatar is used only when there is no photo.
        return images?
            .Where(image => image.Type == ImageType.Avatar || image.Type == ImageType.Photo)
            .OrderBy(image => image.Type != ImageType.Photo)
            .FirstOrDefault();
    }
}
