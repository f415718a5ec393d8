namespace ALDENO.Services.Abstractions;

/// <summary>
/// Fallback modes passed to the IEphemeralMessenger send methods; SilentDrop is zero, the default.
/// </summary>
public enum EphemeralFallback
{
	SilentDrop,
	VisibleWithNotice
}
