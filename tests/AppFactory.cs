/*
 * Runs the real web program in memory for tests, with its connection string pointed at a database
 * file that belongs to one factory, and gives tests helpers to drive it the way a browser would. A
 * test class shares one AppFactory through a class fixture, so every test in that class sees the
 * same database. Query reads that database through a scoped context. The Web extensions create
 * clients, post forms together with their hidden fields, decode response bodies and sign users up.
 * SignUp must succeed before a client fetches pages that need an account.
 */
using System.Net;
using System.Text.RegularExpressions;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.DependencyInjection;
using Mutual_Transfer_Project.Data;

namespace Mutual_Transfer_Project.Tests
{
    // The real program on a database file of its own; each test class gets one.
    public class AppFactory : WebApplicationFactory<Program>
    {
        /// <summary>
        /// A new GUID for each factory keeps test classes from sharing one database file. The "N"
        /// format gives only hex digits, which are valid in a file name.
        /// </summary>
        public readonly string DatabaseFile = Path.Combine(Path.GetTempPath(), $"mutual-{Guid.NewGuid():N}.db");

        protected override void ConfigureWebHost(IWebHostBuilder builder)
        {
            // UseSetting overrides the configured connection string before the program reads it,
            // so the app's context opens this file.
            builder.UseSetting("ConnectionStrings:DefaultConnection", $"Data Source={DatabaseFile}");
        }

        public T Query<T>(Func<ApplicationDbContext, T> query)
        {
            // A new scope gives a new context, so the query sees what requests have saved rather
            // than entities cached by an earlier query. The context is disposed on return, so T
            // must already hold materialized results, not a deferred query.
            using var scope = Services.CreateScope();
            return query(scope.ServiceProvider.GetRequiredService<ApplicationDbContext>());
        }

        protected override void Dispose(bool disposing)
        {
            // The host is shut down first so it no longer holds the file; File.Delete does nothing
            // if the file was never created.
            base.Dispose(disposing);
            File.Delete(DatabaseFile);
        }
    }

    public static class Web
    {
        public static HttpClient NewClient(this WebApplicationFactory<Program> factory) =>
            factory.CreateClient(new WebApplicationFactoryClientOptions { AllowAutoRedirect = false });

        public static Task<HttpResponseMessage> Post(this HttpClient client, string url, params (string, string)[] fields) =>
            client.PostAsync(url, new FormUrlEncodedContent(fields.Select(f => new KeyValuePair<string, string>(f.Item1, f.Item2))));

        // Shows the form, then posts the given fields with its hidden ones (the antiforgery token among them), as a browser would.
        public static Task<HttpResponseMessage> PostForm(this HttpClient client, string url, params (string, string)[] fields) =>
            client.PostFrom(url, url, fields);

        /// <summary>
        /// pageUrl and url may differ, so the hidden fields of one page can be posted to another
        /// action, as the tests do for Delete, Edit and AcceptTransfer.
        /// </summary>
        public static async Task<HttpResponseMessage> PostFrom(this HttpClient client, string pageUrl, string url, params (string, string)[] fields)
        {
            string page = await client.GetStringAsync(pageUrl);
            // Takes each hidden input's name and its HTML-decoded value. A field the caller passes
            // replaces a hidden one of the same name. DistinctBy keeps the first of repeated
            // names, so a page with two forms still posts only one token.
            var hidden = Regex.Matches(page, "<input[^>]*type=\"hidden\"[^>]*>")
                .Select(input => (Regex.Match(input.Value, "name=\"([^\"]*)\"").Groups[1].Value, WebUtility.HtmlDecode(Regex.Match(input.Value, "value=\"([^\"]*)\"").Groups[1].Value)))
                .Where(input => !fields.Any(f => f.Item1 == input.Item1)).DistinctBy(input => input.Item1);
            return await client.Post(url, fields.Concat(hidden).ToArray());
        }

        public static async Task<string> Body(this Task<HttpResponseMessage> response) =>
            WebUtility.HtmlDecode(await (await response).Content.ReadAsStringAsync());

        public static async Task<HttpClient> SignUp(this WebApplicationFactory<Program> factory, string name, int companyId = 1, string password = "secret")
        {
            var client = factory.NewClient();
            // Department and designation 1 are always used. The client keeps the sign-in cookie,
            // so the returned client acts as this user in later requests.
            var response = await client.Post("/Account/SignUp", ("Email", $"{name}@mail.test"), ("Password", password), ("Name", name),
                ("CompanyId", companyId.ToString()), ("DepartmentId", "1"), ("DesignationId", "1"));
            // A successful sign-up redirects to /Home/Index. Any other answer, such as the form
            // shown again, fails the test here.
            Assert.Equal("/Home/Index", response.Headers.Location?.OriginalString);
            return client;
        }
    }
}
