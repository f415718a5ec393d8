/*
 * Lists the possible outcomes of a request to remove an account.
 */
namespace ALDENO.API.Models;

public enum AccountRemovalStatus
{
	Registered,
	AlreadyRegistered,
	AccountNotFound,
	Failed,
	Completed
}
