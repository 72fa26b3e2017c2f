// Stand-in for the SMTP server the email service sends through: SMTP on a loopback port with STARTTLS (local certificate)
// and AUTH for the configured sender; every message received is kept as an .eml file in the mail folder.
using System.Buffers;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using SmtpServer;
using SmtpServer.Authentication;
using SmtpServer.Protocol;
using SmtpServer.Storage;

string Setting(string name, string fallback) => Environment.GetEnvironmentVariable(name) ?? fallback;

var certificate = X509CertificateLoader.LoadPkcs12FromFile(Setting("SMTP_CERT_PFX", ".run/certs/server.pfx"), Setting("BIHUB_CERT_PASSWORD", "bihub"));
var options = new SmtpServerOptionsBuilder()
    .ServerName("localhost")
    .Endpoint(endpoint => endpoint
        .Endpoint(new IPEndPoint(IPAddress.Loopback, int.Parse(Setting("SMTP_PORT", "2525"))))
        .Certificate(certificate))
    .Build();

var services = new SmtpServer.ComponentModel.ServiceProvider();
services.Add(new FolderMessageStore(Setting("SMTP_MAIL_DIR", ".run/mail")));
services.Add(new SenderAuthenticator(Setting("SMTP_USER", "bihub@localhost"), Setting("SMTP_PASSWORD", "bihub")));
Console.WriteLine("SMTP stand-in listening");
await new SmtpServer.SmtpServer(options, services).StartAsync(CancellationToken.None);

class FolderMessageStore(string folder) : MessageStore
{
    /// <summary>
    /// Every message is only written to the folder and answered OK. Nothing is relayed or delivered
    /// onward, unlike a real mail server.
    /// </summary>
    public override async Task<SmtpResponse> SaveAsync(ISessionContext context, IMessageTransaction transaction, ReadOnlySequence<byte> buffer, CancellationToken cancellationToken)
    {
        Directory.CreateDirectory(folder);
        await using var file = File.Create(Path.Combine(folder, $"{DateTime.UtcNow:yyyyMMddHHmmssfff}-{Guid.NewGuid():N}.eml"));
        foreach (var segment in buffer)
        {
            await file.WriteAsync(segment, cancellationToken);
        }
        return SmtpResponse.Ok;
    }
}

class SenderAuthenticator(string user, string password) : IUserAuthenticator
{
    public Task<bool> AuthenticateAsync(ISessionContext context, string userName, string pass, CancellationToken cancellationToken) =>
        Task.FromResult(userName == user && pass == password);
}
