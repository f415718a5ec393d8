using System;

namespace ALDENO.Tournaments.Rttf;

/// <summary>
/// Thrown when a tournament cannot be exported in RTTF format (such as negative scores).
/// </summary>
public sealed class RttfExportException : Exception
{
    /// <inheritdoc />
    public RttfExportException(string message)
        : base(message)
    {
    }
}
