// Stand-in for Google's OAuth2 token endpoint and FCM's messages:send (see FcmServer). Argument: [port];
// default 9091 on 127.0.0.1.
using FcmStandIn;

int port = args.Length > 0 ? int.Parse(args[0]) : 9091;
FcmServer server = new();
await server.StartAsync(port);
Console.WriteLine($"FCM stand-in on http://127.0.0.1:{port}");
await server.WaitForShutdownAsync();
