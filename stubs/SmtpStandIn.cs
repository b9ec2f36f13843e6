// Stands in for the SMTP server that SenMail sends through: a real SMTP server (the SmtpServer
// package) that saves each message it accepts as an .eml file in the outbox's mail folder. It takes
// mail with or without AUTH, but refuses AUTH for any user other than its own.
using System.Buffers;
using System.Net;
using SmtpServer;
using SmtpServer.Authentication;
using SmtpServer.ComponentModel;
using SmtpServer.Protocol;
using SmtpServer.Storage;

namespace ObdaRio.Stubs;

public static class SmtpStandIn
{
    public const string User = "obdario@localhost";
    public const string Password = "obdario-smtp";

    public static Task RunAsync(Outbox outbox, int port)
    {
        ISmtpServerOptions options = new SmtpServerOptionsBuilder()
            .ServerName("localhost")
            .Endpoint(endpoint => endpoint
                .Endpoint(new IPEndPoint(IPAddress.Loopback, port))
                .AllowUnsecureAuthentication(true)
                .AuthenticationRequired(false))
            .Build();
        ServiceProvider services = new ServiceProvider();
        services.Add(new MailStore(outbox));
        services.Add(new DelegatingUserAuthenticator((user, password) => user == User && password == Password));
        return new SmtpServer.SmtpServer(options, services).StartAsync(CancellationToken.None);
    }

    private class MailStore : MessageStore
    {
        private readonly Outbox outbox;

        public MailStore(Outbox outbox)
        {
            this.outbox = outbox;
        }

        public override Task<SmtpResponse> SaveAsync(ISessionContext context, IMessageTransaction transaction,
            ReadOnlySequence<byte> buffer, CancellationToken cancellationToken)
        {
            outbox.Save("mail", "message.eml", buffer.ToArray());
            return Task.FromResult(SmtpResponse.Ok);
        }
    }
}
