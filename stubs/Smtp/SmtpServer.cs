// Stand-in for the SMTP server that EmailSender (MailKit) sends through: accepts EHLO/HELO, AUTH PLAIN
// and LOGIN (any account, no TLS), MAIL FROM, RCPT TO, DATA, RSET, NOOP and QUIT, and keeps each
// message as a .eml file in a folder, so a run can read what was mailed.
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace SmtpStandIn;

/// <summary>
/// A small SMTP server on 127.0.0.1 that stores every accepted message as a .eml file.
/// </summary>
public sealed class SmtpServer
{
    private TcpListener? _listener;
    private string _folder = "";
    private int _count;

    /// <summary>
    /// Starts listening on 127.0.0.1 at the given port; messages go to the folder, which is created if missing.
    /// </summary>
    public void Start(int port, string folder)
    {
        _folder = Directory.CreateDirectory(folder).FullName;
        _listener = new TcpListener(IPAddress.Loopback, port);
        _listener.Start();
        _ = AcceptAsync(_listener);
    }

    /// <summary>
    /// Stops listening; sessions already open end with their connection.
    /// </summary>
    public void Stop() => _listener?.Stop();

    private async Task AcceptAsync(TcpListener listener)
    {
        while (true)
        {
            TcpClient client;
            try
            {
                client = await listener.AcceptTcpClientAsync();
            }
            catch (Exception e) when (e is SocketException or ObjectDisposedException)
            {
                return;
            }

            _ = ServeAsync(client);
        }
    }

    private async Task ServeAsync(TcpClient client)
    {
        using (client)
        {
            // Latin-1 maps each byte to one char and back, so the message is stored byte for byte.
            NetworkStream stream = client.GetStream();
            StreamReader reader = new(stream, Encoding.Latin1);
            StreamWriter writer = new(stream, Encoding.Latin1) { NewLine = "\r\n", AutoFlush = true };
            bool authenticated = false;
            string? sender = null;
            List<string> recipients = [];

            try
            {
                await writer.WriteLineAsync("220 localhost ESMTP stand-in");
                while (await reader.ReadLineAsync() is { } line)
                {
                    string verb = line.Split(' ', 2)[0].ToUpperInvariant();
                    string argument = line.Length > verb.Length ? line[(verb.Length + 1)..].Trim() : "";
                    switch (verb)
                    {
                        case "EHLO":
                            await writer.WriteLineAsync("250-localhost\r\n250 AUTH PLAIN LOGIN");
                            break;
                        case "HELO":
                        case "NOOP":
                            await writer.WriteLineAsync("250 OK");
                            break;
                        case "AUTH":
                            authenticated = await AuthenticateAsync(argument, reader, writer);
                            await writer.WriteLineAsync(authenticated ? "235 2.7.0 Authentication successful" : "535 5.7.8 Authentication failed");
                            break;
                        case "MAIL" when !authenticated:
                            await writer.WriteLineAsync("530 5.7.0 Authentication required");
                            break;
                        case "MAIL":
                            sender = argument;
                            recipients.Clear();
                            await writer.WriteLineAsync("250 OK");
                            break;
                        case "RCPT" when sender is null:
                            await writer.WriteLineAsync("503 5.5.1 MAIL first");
                            break;
                        case "RCPT":
                            recipients.Add(argument);
                            await writer.WriteLineAsync("250 OK");
                            break;
                        case "DATA" when recipients.Count == 0:
                            await writer.WriteLineAsync("503 5.5.1 RCPT first");
                            break;
                        case "DATA":
                            await writer.WriteLineAsync("354 End data with <CR><LF>.<CR><LF>");
                            string path = await ReceiveAsync(reader);
                            sender = null;
                            recipients.Clear();
                            await writer.WriteLineAsync($"250 OK queued as {Path.GetFileName(path)}");
                            break;
                        case "RSET":
                            sender = null;
                            recipients.Clear();
                            await writer.WriteLineAsync("250 OK");
                            break;
                        case "QUIT":
                            await writer.WriteLineAsync("221 Bye");
                            return;
                        default:
                            await writer.WriteLineAsync("502 5.5.2 Command not implemented");
                            break;
                    }
                }
            }
            catch (IOException)
            {
                // The client went away mid-session.
            }
        }
    }

    /// <summary>
    /// Runs AUTH PLAIN or LOGIN, with or without an initial response; any user name and password pass.
    /// </summary>
    private static async Task<bool> AuthenticateAsync(string argument, StreamReader reader, StreamWriter writer)
    {
        string[] parts = argument.Split(' ', 2);
        string? initial = parts.Length > 1 ? parts[1] : null;
        try
        {
            switch (parts[0].ToUpperInvariant())
            {
                case "PLAIN":
                    if (initial is null)
                    {
                        await writer.WriteLineAsync("334 ");
                        initial = await reader.ReadLineAsync();
                    }

                    // authorization identity \0 user name \0 password
                    string[] fields = Encoding.UTF8.GetString(Convert.FromBase64String(initial ?? "")).Split('\0');
                    return fields.Length == 3 && fields[1].Length > 0;
                case "LOGIN":
                    if (initial is null)
                    {
                        await writer.WriteLineAsync("334 VXNlcm5hbWU6");
                        initial = await reader.ReadLineAsync();
                    }

                    string user = Encoding.UTF8.GetString(Convert.FromBase64String(initial ?? ""));
                    await writer.WriteLineAsync("334 UGFzc3dvcmQ6");
                    Convert.FromBase64String(await reader.ReadLineAsync() ?? "");
                    return user.Length > 0;
                default:
                    return false;
            }
        }
        catch (FormatException)
        {
            // Not base64, including the "*" that cancels an exchange.
            return false;
        }
    }

    /// <summary>
    /// Reads the message up to the lone dot, undoes dot-stuffing and writes it to a new .eml file.
    /// </summary>
    private async Task<string> ReceiveAsync(StreamReader reader)
    {
        StringBuilder message = new();
        while (await reader.ReadLineAsync() is { } line && line != ".")
        {
            message.Append(line.StartsWith('.') ? line[1..] : line).Append("\r\n");
        }

        string path = Path.Combine(_folder, $"{DateTime.UtcNow:yyyyMMdd-HHmmss-fff}-{Interlocked.Increment(ref _count):D4}.eml");
        await File.WriteAllTextAsync(path, message.ToString(), Encoding.Latin1);
        return path;
    }
}
