// Stand-in for the SMTP server that EmailSender (MailKit) sends through. Arguments: [port] [folder];
// defaults 2525 on 127.0.0.1 and a "mail" folder beside the program.
using SmtpStandIn;

int port = args.Length > 0 ? int.Parse(args[0]) : 2525;
string folder = args.Length > 1 ? args[1] : Path.Combine(AppContext.BaseDirectory, "mail");

SmtpServer server = new();
server.Start(port, folder);
Console.WriteLine($"SMTP stand-in on 127.0.0.1:{port}, messages in {Path.GetFullPath(folder)}");
await Task.Delay(Timeout.Infinite);
