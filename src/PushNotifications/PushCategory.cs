namespace ALDENO.PushNotifications;

/// <summary>
/// Three push categories; ActionRequired is zero, so it is the default value.
/// </summary>
public enum PushCategory
{
	ActionRequired,

	Activity,

	Info
}
