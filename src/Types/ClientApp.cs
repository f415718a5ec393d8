/*
 * Client platforms; no member has an explicit value, so default(ClientApp) is Web.
 */
namespace ALDENO.Types;

public enum ClientApp
{
	Web,
	Android,
	iOS,
	Windows,
}
