// Stand-ins for the servers ObdaRio talks to, which can't be had here: SMTP (port 2525), SQL Server
// (TDS, port 14330) and, over HTTP on port 5080, the WhatsApp Business API with its sender API, the
// SMS gateway, the Telegram Bot API and the mailer API. All listen on 127.0.0.1 only, and each writes
// what it accepted into the outbox folder given as the one argument.
//
//   dotnet run --project stubs -- <outbox>
using System.Net;
using System.Net.Sockets;
using ObdaRio.Stubs;

string outbox = Path.GetFullPath(args.Length > 0 ? args[0] : "outbox");
Directory.CreateDirectory(outbox);
Outbox box = new Outbox(outbox);

Task[] servers =
{
    SmtpStandIn.RunAsync(box, 2525),
    SqlServerStandIn.RunAsync(Path.Combine(AppContext.BaseDirectory, "settings.sql"), 14330),
    HttpStandIn.RunAsync(box, 5080),
};
// Ready once each port takes connections; a server that fails to start ends the program.
foreach (int port in new[] { 2525, 14330, 5080 })
{
    while (true)
    {
        Task failed = servers.FirstOrDefault(server => server.IsCompleted);
        if (failed != null)
        {
            await failed;
        }
        try
        {
            using TcpClient probe = new TcpClient();
            await probe.ConnectAsync(IPAddress.Loopback, port);
            break;
        }
        catch (SocketException)
        {
            await Task.Delay(50);
        }
    }
}
Console.WriteLine("Stand-ins listening on 127.0.0.1: SMTP 2525, SQL Server 14330, HTTP 5080; outbox " + outbox);
await Task.WhenAny(servers).Unwrap();
