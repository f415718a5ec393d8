/*
 * Timer job that resolves the chat service from the provider it receives and asks it to
 * recalculate default chat topics, passing the cancellation token through.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using ALDENO.DataProviders.Abstractions;
using ALDENO.Timers.Core;

namespace ALDENO.Timers;

public class DbMaintenanceTimer(
   IServiceScopeFactory serviceScopeFactory,
   ILogger<DbMaintenanceTimer> logger
) : TimersBase(serviceScopeFactory, logger)
{
   /// <summary>
   /// 23 * 60 gives 1380 minutes.
   /// </summary>
   public override int? IntervalInMinutes => 23 * 60; // 23 hours

   public override bool RunOnStart => true;

   internal override async Task InvokeInternalAsync(IServiceProvider serviceProvider, CancellationToken cancellationToken)
   {
      IChatService chatService = serviceProvider.GetRequiredService<IChatService>();
      await chatService.RecalculateChatDefaultTopicsAsync(cancellationToken);
   }
}
