namespace ALDENO.PushNotifications;

/// <summary>
/// A device's push token and the platform it belongs to.
/// </summary>
public record FcmToken(string Token, FcmPlatform Platform);
