namespace ALDENO.Services.Abstractions;

using System.Collections.Generic;
using System.Threading.Tasks;
using ALDENO.Types.ApiResponses;
using ALDENO.Types;

/// <summary>
/// GetSystemStatusAsync returns a SystemStatusResponse; LogException is synchronous and takes a
/// user id, message details, an app Version and a map of extra values.
/// </summary>
public interface ISystemService
{
	Task<SystemStatusResponse> GetSystemStatusAsync();
	void LogException(
		int userId,
		string message,
		string stackTrace,
		string deviceInfo,
		System.Version appVersion,
		Dictionary<string, object> additionalInfo);
}
