namespace ALDENO.Exceptions;

/// <summary>
/// Exception thrown when attempting to register with an email address that is already registered.
/// </summary>
public class EmailAlreadyRegisteredException : Exception {
    /// <summary>
    /// Gets the email address that was already registered.
    /// </summary>
    public string? Email { get; }

    /// <summary>
    /// Initializes a new instance of the <see cref="EmailAlreadyRegisteredException"/> class.
    /// </summary>
    public EmailAlreadyRegisteredException()
        : base("An account with this email is already registered.") { }

    /// <summary>
    /// Initializes a new instance of the <see cref="EmailAlreadyRegisteredException"/> class with a specified email address.
    /// </summary>
    /// <param name="email">The email address that was already registered.</param>
    public EmailAlreadyRegisteredException(string email)
        : base($"An account with email '{email}' is already registered.") {
        // Kept so callers can name the duplicate address.
        Email = email;
    }
}
