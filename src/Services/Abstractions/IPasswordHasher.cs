namespace ALDENO.Services.Abstractions;

/// <summary>
/// Hash turns a password into a string, and Verify checks a password against such a string.
/// </summary>
public interface IPasswordHasher
{
	string Hash(string password);
	bool Verify(string password, string hash);
}
