/*
 * Checks the forgot-password action in three cases: a known email gets a new password mailed that
 * then signs in; an unknown email is refused; a mail server that does not answer shows its error
 * on the page. Each mail test builds a variant host with WithWebHostBuilder, overriding only
 * Smtp:Port. The variant therefore keeps the fixture's database file and its users.
 */
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Text.RegularExpressions;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc.Testing;

namespace Mutual_Transfer_Project.Tests
{
    public class ForgotPasswordTests : IClassFixture<AppFactory>
    {
        private readonly AppFactory _app;

        public ForgotPasswordTests(AppFactory app)
        {
            _app = app;
        }

        /// <summary>
        /// Binding to port 0 lets the operating system pick an unused port. The listener is stopped
        /// at once, leaving the port free for the mail server, or leaving nothing listening on it
        /// in the failure test.
        /// </summary>
        private static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        private WebApplicationFactory<Program> MailingTo(int port) =>
            _app.WithWebHostBuilder(builder => builder.UseSetting("Smtp:Port", port.ToString()));

        [Fact]
        public async Task The_password_is_mailed_through_the_stand_in()
        {
            string folder = Directory.CreateTempSubdirectory().FullName;
            int port = FreePort();
            // The server task is not awaited and runs for the rest of the test. The test reads a
            // localhost.pem certificate from the folder, and later reads the received mail back as
            // an .eml file.
            _ = SmtpStandIn.MailServer.StartAsync(port, folder, CancellationToken.None);
            var standIn = X509Certificate2.CreateFromPem(File.ReadAllText(Path.Combine(folder, "localhost.pem")));
            // This process-wide callback accepts a server certificate only when it equals the one
            // read from the folder.
            ServicePointManager.ServerCertificateValidationCallback = (_, certificate, _, _) => standIn.Equals(certificate);
            var app = MailingTo(port);
            await app.SignUp("eve", password: "eve-pass");

            string page = await app.NewClient().Post("/Account/ForgotPassword", ("Email", "eve@mail.test")).Body();

            Assert.Contains("Please check email to retrive password.", page);
            string mail = File.ReadAllText(Directory.GetFiles(folder, "*.eml").Single());
            Assert.Contains("To: eve@mail.test", mail);
            Assert.Contains("Subject: Forgot Password", mail);
            // The \S+ pattern takes the mailed password up to the first whitespace. The test
            // requires it to differ from the sign-up password and to be accepted by SignIn, which
            // answers success with a redirect.
            string mailed = Regex.Match(mail, "Your Password is :(\\S+)").Groups[1].Value;
            Assert.NotEqual("eve-pass", mailed);
            Assert.Equal(HttpStatusCode.Redirect, (await app.NewClient().Post("/Account/SignIn", ("Email", "eve@mail.test"), ("Password", mailed))).StatusCode);
        }

        [Fact]
        public async Task An_unknown_email_is_refused()
        {
            Assert.Contains("User not found.", await _app.NewClient().Post("/Account/ForgotPassword", ("Email", "ghost@mail.test")).Body());
        }

        [Fact]
        public async Task A_mail_server_that_does_not_answer_shows_its_error()
        {
            // Nothing listens on the freed port, so sending fails and the page must show the mail
            // exception's message instead of the success text.
            var app = MailingTo(FreePort());
            await app.SignUp("fay");

            string page = await app.NewClient().Post("/Account/ForgotPassword", ("Email", "fay@mail.test")).Body();

            Assert.Contains("Failure sending mail.", page);
            Assert.DoesNotContain("Please check email", page);
        }
    }
}
