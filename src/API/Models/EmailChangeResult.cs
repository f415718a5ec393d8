/*
 * Lists the outcomes of an email change, from confirmation sent to password problems.
 */
namespace ALDENO.API.Models;

public enum EmailChangeResult
{
	ConfirmationSent,
	InvalidPassword,
	EmailTaken,
	PasswordRequired
}
