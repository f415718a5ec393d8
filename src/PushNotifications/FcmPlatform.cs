namespace ALDENO.PushNotifications;

/// <summary>
/// Device platform passed with push sends and token registration; Unknown is zero, the default
/// value.
/// </summary>
public enum FcmPlatform
{
	Unknown,
	Web,
	Android,
	iOS
}
