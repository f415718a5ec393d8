namespace ALDENO.Services.Abstractions;

using Microsoft.AspNetCore.Http;
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

/// <summary>
/// Avatar images keyed by Guid. GetAvatar returns a FileStream for a Guid. SetAvatarImageAsync
/// takes an image from a URL, an uploaded IFormFile or a Stream for a player id, and
/// UploadAvatarAsync takes the same three sources without a player; both return a Guid.
/// </summary>
public interface IImageStore
{
	/// <summary>
	/// The returned FileStream implements IDisposable; a using block releases the file handle once
	/// reading is done.
	/// </summary>
	FileStream GetAvatar(Guid filename);

	Task<Guid> SetAvatarImageAsync(
		int playerId,
		string url,
		CancellationToken cancellationToken = default);

	Task<Guid> SetAvatarImageAsync(
		int playerId,
		IFormFile file,
		CancellationToken cancellationToken = default);

	/// <summary>
	/// Only the Stream overload takes a telegramFileId, and it is optional.
	/// </summary>
	Task<Guid> SetAvatarImageAsync(
		int playerId,
		Stream stream,
		string telegramFileId = null,
		CancellationToken cancellationToken = default);

	Task<Guid> UploadAvatarAsync(
		IFormFile file,
		CancellationToken cancellationToken = default);

	Task<Guid> UploadAvatarAsync(
		string url,
		CancellationToken cancellationToken = default);

	Task<Guid> UploadAvatarAsync(
		Stream stream,
		CancellationToken cancellationToken = default);
}
