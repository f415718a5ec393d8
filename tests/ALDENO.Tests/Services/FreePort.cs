using System.Net;
using System.Net.Sockets;

namespace ALDENO.Tests.Services;

/// <summary>
/// A port on 127.0.0.1 that nothing listens on, for a stand-in server.
/// </summary>
internal static class FreePort
{
    public static int Next()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }
}
