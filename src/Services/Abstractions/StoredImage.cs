/*
 * Pairs an open file stream with its content type, and disposing the record disposes that stream.
 */
namespace ALDENO.Services.Abstractions;

public sealed record StoredImage(FileStream Stream, string ContentType) : IDisposable
{
    public void Dispose() => Stream.Dispose();
}
