/*
 * A disposable job with a nullable minute interval and an InvokeAsync entry point; RunOnStart and
 * RunOnSessionStart default to false unless an implementation defines them itself.
 */
namespace ALDENO.Timers.Abstractions
{
	using System;
	using System.Threading;
	using System.Threading.Tasks;

	public interface ITimers : IDisposable
	{
		int? IntervalInMinutes { get; }
		bool RunOnStart => false;
		bool RunOnSessionStart => false;

		Task InvokeAsync(
			CancellationToken cancellationToken);
	}
}
