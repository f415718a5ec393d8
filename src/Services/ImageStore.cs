/*
 * Stores avatar images as files named by a fresh Guid and links them to players. Uploads from a
 * URL, a form file or a stream all end in the stream overload of UploadAvatarAsync, which writes
 * the file and returns its new name. The SetAvatarImageAsync overloads upload first and then
 * record that name on the player through the repository, so the file is on disk before the player
 * points to it. GetAvatar reads a file back by the same Guid name.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;
using ALDENO.DataProviders.Abstractions;
using ALDENO.Services.Abstractions;

namespace ALDENO.Services;

/// <summary>
/// Keeps avatar files under their Guid names in the folder of the "ImageStore:Folder" setting
/// (by default "images" under the app's base directory) and records them on the player through
/// the player repository.
/// </summary>
public class ImageStore : IImageStore
{
    private readonly IPlayerRepository _playerRepository;
    private readonly IHttpClientFactory _httpClientFactory;
    private readonly string _folder;

    public ImageStore(IPlayerRepository _playerRepository, IHttpClientFactory _httpClientFactory, IConfiguration _configuration)
    {
        this._playerRepository = _playerRepository;
        this._httpClientFactory = _httpClientFactory;
        // The pattern rejects both a missing and an empty setting, so an unset or empty
        // "ImageStore:Folder" falls back to the "images" folder next to the application binaries.
        _folder = _configuration["ImageStore:Folder"] is { Length: > 0 } folder
            ? folder
            : Path.Combine(AppContext.BaseDirectory, "images");
    }

    /// <summary>
    /// File.OpenRead throws when no file has that name; the caller owns the returned stream and
    /// must dispose it.
    /// </summary>
    public FileStream GetAvatar(Guid filename) => File.OpenRead(GetPath(filename));

    public async Task<Guid> SetAvatarImageAsync(int playerId, string url, CancellationToken cancellationToken = default) =>
        await AssignAsync(playerId, await UploadAvatarAsync(url, cancellationToken), null, cancellationToken);

    public async Task<Guid> SetAvatarImageAsync(int playerId, IFormFile file, CancellationToken cancellationToken = default) =>
        await AssignAsync(playerId, await UploadAvatarAsync(file, cancellationToken), null, cancellationToken);

    /// <summary>
    /// Only this overload carries a Telegram file id to the repository; the URL and form-file
    /// overloads pass null.
    /// </summary>
    public async Task<Guid> SetAvatarImageAsync(int playerId, Stream stream, string telegramFileId = null, CancellationToken cancellationToken = default) =>
        await AssignAsync(playerId, await UploadAvatarAsync(stream, cancellationToken), telegramFileId, cancellationToken);

    public async Task<Guid> UploadAvatarAsync(IFormFile file, CancellationToken cancellationToken = default)
    {
        await using Stream stream = file.OpenReadStream();
        return await UploadAvatarAsync(stream, cancellationToken);
    }

    public async Task<Guid> UploadAvatarAsync(string url, CancellationToken cancellationToken = default)
    {
        // GetStreamAsync throws for a non-success HTTP status, so nothing is written for a failed
        // download; the response stream is disposed once it has been copied.
        await using Stream stream = await _httpClientFactory.CreateClient().GetStreamAsync(url, cancellationToken);
        return await UploadAvatarAsync(stream, cancellationToken);
    }

    public async Task<Guid> UploadAvatarAsync(Stream stream, CancellationToken cancellationToken = default)
    {
        Guid name = Guid.NewGuid();
        // Creating the folder first lets File.Create succeed on the first upload; the call does
        // nothing when the folder already exists.
        Directory.CreateDirectory(_folder);
        // Each upload uses a new Guid as its name, so it lands in its own file rather than
        // replacing an earlier avatar.
        await using FileStream file = File.Create(GetPath(name));
        // Copying starts at the stream's current position, and the caller's stream is left open
        // here.
        await stream.CopyToAsync(file, cancellationToken);
        return name;
    }

    private async Task<Guid> AssignAsync(int playerId, Guid name, string telegramFileId, CancellationToken cancellationToken)
    {
        await _playerRepository.SetAvatarImageAsync(playerId, name, telegramFileId, cancellationToken);
        return name;
    }

    private string GetPath(Guid name) => Path.Combine(_folder, name.ToString());
}
