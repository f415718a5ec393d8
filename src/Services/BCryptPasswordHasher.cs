using BCrypt.Net;
using ALDENO.Services.Abstractions;

namespace ALDENO.Services;

/// <summary>
/// BCrypt implementation of password hasher.
/// Uses BCrypt with default cost factor (11) for secure password hashing.
/// </summary>
internal class BCryptPasswordHasher : IPasswordHasher
{
    /// <summary>
    /// Generate a hash from a plain text password using BCrypt.
    /// </summary>
    /// <param name="password">Plain text password</param>
    /// <returns>BCrypt hash</returns>
    public string Hash(string password)
    {
        // The work factor is whatever the library default is, and each call makes a fresh random
        // salt, so hashing the same password twice gives different strings.
        return BCrypt.Net.BCrypt.HashPassword(password);
    }

    /// <summary>
    /// Verify a password against a BCrypt hash.
    /// </summary>
    /// <param name="password">Plain text password to verify</param>
    /// <param name="hash">BCrypt hash to compare against</param>
    /// <returns>True if password matches the hash, false otherwise</returns>
    public bool Verify(string password, string hash)
    {
        // A missing or blank stored hash counts as a mismatch, never as an error.
        if (string.IsNullOrWhiteSpace(hash))
        {
            return false;
        }

        try
        {
            // These options must match how the stored hashes were produced, or every check returns
            // false.
            return BCrypt.Net.BCrypt.Verify(
                password,
                hash,
                enhancedEntropy: false,
                hashType: HashType.SHA256);
        }
        catch (SaltParseException)
        {
            // Invalid hash format - return false instead of throwing
            return false;
        }
    }
}
