using System;
using System.Buffers.Text;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Security.Cryptography;
using System.Text;
using ALDENO.Configuration;

namespace ALDENO.Notifications;

/// <summary>
/// Signed tokens behind the email-preferences links: a player id and a MAC over the id and the address.
/// </summary>
public sealed class EmailPreferenceTokens(
    AldenoConfiguration _configuration)
{
    // The version in the token covers a change of the input or the algorithm without breaking the links already sent.
    private const string Version = "e1";
    private const int MacBytes = 16;

    /// <summary>
    /// Off without the configured key.
    /// </summary>
    public bool Enabled => !string.IsNullOrEmpty(_configuration.EmailPreferencesKey);

    public string? Create(int playerId, string email)
        => !Enabled ? null : $"{Version}.{playerId}.{Mac(playerId, email)}";

    /// <summary>
    /// The player the token was issued for. Reads nothing secret — whether the token is the right one is Matches's job.
    /// </summary>
    public static bool TryReadPlayerId([NotNullWhen(true)] string? token, out int playerId)
    {
        playerId = 0;
        string[]? parts = token?.Split('.');
        // Exactly three parts: the current version, an id and a non-empty MAC; a token of another
        // version or with extra dots fails here.
        if (parts is not [Version, string id, { Length: > 0 }])
            return false;

        // NumberStyles.None rejects signs, spaces and separators, so "+7" or " 7" fails; zero and
        // overflowing ids fail as well.
        return int.TryParse(id, NumberStyles.None, CultureInfo.InvariantCulture, out playerId) && playerId > 0;
    }

    public bool Matches(string? token, int playerId, string email)
    {
        // A blank email never matches, so a token cannot pass against an empty address.
        if (!Enabled || string.IsNullOrWhiteSpace(email))
            return false;

        // The MAC is recomputed from the given id and address, so a token read for one player
        // cannot match for another.
        return TryReadPlayerId(token, out int tokenPlayerId)
            && tokenPlayerId == playerId
            && CryptographicOperations.FixedTimeEquals(Encoding.ASCII.GetBytes(Mac(playerId, email)),
                Encoding.ASCII.GetBytes(token![(token.LastIndexOf('.') + 1)..]));
    }

    private string Mac(int playerId, string email)
    {
        byte[] key = Encoding.UTF8.GetBytes(_configuration.EmailPreferencesKey!);
        byte[] message = Encoding.UTF8.GetBytes($"aldeno-email-prefs|{Version}|{playerId}|{email.Trim().ToLowerInvariant()}");
        // The 32-byte HMAC is cut to its first 16 bytes, which encode to 22 Base64Url characters
        // without padding, safe in a URL.
        byte[] mac = HMACSHA256.HashData(key, message)[..MacBytes];
        return Base64Url.EncodeToString(mac);
    }
}
