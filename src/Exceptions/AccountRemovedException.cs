namespace ALDENO.Exceptions;

/// <summary>
/// Exception thrown when attempting to authenticate with an email address associated with a removed account.
/// </summary>
public class AccountRemovedException : Exception {
    /// <summary>
    /// Gets the email address of the removed account.
    /// </summary>
    public string? Email { get; }

    /// <summary>
    /// Initializes a new instance of the <see cref="AccountRemovedException"/> class.
    /// </summary>
    public AccountRemovedException()
        : base("Account has been deleted and cannot be used for authentication.") { }

    /// <summary>
    /// Initializes a new instance of the <see cref="AccountRemovedException"/> class with a specified email address.
    /// </summary>
    /// <param name="email">The email address of the removed account.</param>
    public AccountRemovedException(string email)
        : base($"Account with email '{email}' has been deleted and cannot be used for authentication.") {
        // Kept so callers can report which account was removed.
        Email = email;
    }
}
