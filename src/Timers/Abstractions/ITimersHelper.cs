/*
 * Reports an exception to an admin; when callerName is omitted, the compiler fills in the calling
 * member's name, so a call inside InvokeAsync passes "InvokeAsync".
 */
namespace ALDENO.Timers.Abstractions
{
	using System;
	using System.Runtime.CompilerServices;
	using System.Threading.Tasks;

	public interface ITimersHelper
	{
		Task ReportErrorToAdminAsync(
			Exception exception,
			[CallerMemberName] string callerName = "");
	}
}
