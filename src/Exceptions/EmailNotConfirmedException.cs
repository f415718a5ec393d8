namespace ALDENO.Exceptions;

/// <summary>
/// Exception thrown when attempting to log in with an unconfirmed email address.
/// </summary>
public class EmailNotConfirmedException : Exception {
    /// <summary>
    /// Gets the email address that has not been confirmed.
    /// </summary>
    public string? Email { get; }

    /// <summary>
    /// Initializes a new instance of the <see cref="EmailNotConfirmedException"/> class.
    /// </summary>
    public EmailNotConfirmedException()
        : base("The email address has not been confirmed yet.") { }

    /// <summary>
    /// Initializes a new instance of the <see cref="EmailNotConfirmedException"/> class with a specified email address.
    /// </summary>
    /// <param name="email">The email address that has not been confirmed.</param>
    public EmailNotConfirmedException(string email)
        : base($"The email address '{email}' has not been confirmed yet.") {
        // Kept so callers can resend a confirmation to this address.
        Email = email;
    }
}
