// Stand-ins for the servers ObdaRio talks to, which can't be had here: SMTP (port 2525), SQL Server
// (TDS, port 14330) and, over HTTP on port 5080, the WhatsApp Business API with its sender API, the
// SMS gateway, the Telegram Bot API and the mailer API. All listen on 127.0.0.1 only, and each writes
// what it accepted into the outbox folder given as the one argument.
//
//   dotnet run --project stubs -- <outbox>
using ObdaRio.Stubs;

string outbox = Path.GetFullPath(args.Length > 0 ? args[0] : "outbox");
Directory.CreateDirectory(outbox);
Outbox box = new Outbox(outbox);

Task smtp = SmtpStandIn.RunAsync(box, 2525);
Task sql = SqlServerStandIn.RunAsync(Path.Combine(AppContext.BaseDirectory, "settings.sql"), 14330);
Task http = HttpStandIn.RunAsync(box, 5080);
Console.WriteLine("Stand-ins listening on 127.0.0.1: SMTP 2525, SQL Server 14330, HTTP 5080; outbox " + outbox);
await Task.WhenAny(smtp, sql, http).Unwrap();
