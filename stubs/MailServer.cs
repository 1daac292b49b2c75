// Stand-in for the mail server that ForgotPassword sends through (smtp.gmail.com in the original settings):
// a small SMTP server on localhost, built on the SmtpServer package. It offers STARTTLS with a self-signed
// certificate for localhost, written out as localhost.pem, and keeps every message it receives as an .eml file.
using System.Buffers;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using SmtpServer;
using SmtpServer.Protocol;
using SmtpServer.Storage;

namespace SmtpStandIn
{
    public static class MailServer
    {
        // Usage: dotnet run --project stubs -- [port, default 2525] [folder, default mail]
        public static async Task Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 2525;
            string folder = Path.GetFullPath(args.Length > 1 ? args[1] : "mail");
            Task server = StartAsync(port, folder, CancellationToken.None);
            Console.WriteLine($"SMTP stand-in on localhost:{port}; certificate {Path.Combine(folder, "localhost.pem")}; messages in {folder}");
            await server;
        }

        public static Task StartAsync(int port, string folder, CancellationToken cancellationToken)
        {
            Directory.CreateDirectory(folder);
            var request = new CertificateRequest("CN=localhost", RSA.Create(2048), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            var names = new SubjectAlternativeNameBuilder();
            names.AddDnsName("localhost");
            request.CertificateExtensions.Add(names.Build());
            var certificate = request.CreateSelfSigned(DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddYears(1));
            File.WriteAllText(Path.Combine(folder, "localhost.pem"), certificate.ExportCertificatePem());

            var options = new SmtpServerOptionsBuilder()
                .ServerName("localhost")
                .Endpoint(builder => builder.Endpoint(new System.Net.IPEndPoint(System.Net.IPAddress.Loopback, port)).Certificate(certificate))
                .Build();
            var services = new SmtpServer.ComponentModel.ServiceProvider();
            services.Add(new FolderMessageStore(folder));
            return new SmtpServer.SmtpServer(options, services).StartAsync(cancellationToken);
        }

        private class FolderMessageStore : MessageStore
        {
            private readonly string _folder;

            public FolderMessageStore(string folder)
            {
                _folder = folder;
            }

            public override async Task<SmtpResponse> SaveAsync(ISessionContext context, IMessageTransaction transaction, ReadOnlySequence<byte> buffer, CancellationToken cancellationToken)
            {
                string path = Path.Combine(_folder, $"{DateTime.Now:yyyyMMddHHmmssfff}-{Guid.NewGuid():N}.eml");
                await File.WriteAllBytesAsync(path, buffer.ToArray(), cancellationToken);
                Console.WriteLine($"Received a message for {string.Join(", ", transaction.To.Select(to => to.User + "@" + to.Host))}: {path}");
                return SmtpResponse.Ok;
            }
        }
    }
}
