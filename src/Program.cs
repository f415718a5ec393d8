using ALDENO.Core;
using ALDENO.DI;
using ALDENO.Services.Abstractions;
using ALDENO.Timers.Core;

// The host reads ASPNETCORE_ENVIRONMENT, which also picks the bot (BotClients.SetupBotSettings). It
// serves no route: the bot polls Telegram for updates and runs its timers.
var builder = WebApplication.CreateBuilder(args);

builder.Services.AddCoreServices(builder.Configuration);
builder.Services.AddActions(builder.Configuration);
builder.Services.AddTimers(builder.Configuration);
builder.Services.AddHostedService<PollingService>();
builder.Services.AddHostedService<TimersDispatcher>();

var app = builder.Build();

app.Services.GetRequiredService<IErrorReporting>().Register();

await app.RunAsync();
