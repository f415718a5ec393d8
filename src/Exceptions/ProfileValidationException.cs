namespace ALDENO.Exceptions;

/// <summary>
/// Thrown when a name fails the profile-name check (a deny-list of profanity and
/// its disguised forms/variants such as l33t-speak).
/// <para>
/// This is for requests that are well-formed but unacceptable. Genuinely malformed input —
/// empty, over the length cap, control characters — is <c>ArgumentException</c> instead.
/// </para>
/// </summary>
[Serializable]
public class ProfileValidationException : Exception
{
    /// <summary>Which part of the profile was rejected — <c>"FirstName"</c> or <c>"LastName"</c>.</summary>
    public string Field { get; }

    /// <summary>
    /// The field should be "FirstName" or "LastName" so that clients can point the error at the
    /// right input.
    /// </summary>
    public ProfileValidationException(string field, string message) : base(message)
    {
        Field = field;
    }
}
