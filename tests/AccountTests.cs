/*
 * Integration tests that drive the account pages over HTTP with clients from the shared AppFactory
 * fixture and read the database directly through Query to confirm what was stored. They cover
 * registration and duplicate refusal, sign-in with right and wrong passwords, sign-out, password
 * change and the navigation partial. Each test registers its own user name, so the shared database
 * never sees the same email twice.
 */
using System.Net;

namespace Mutual_Transfer_Project.Tests
{
    public class AccountTests : IClassFixture<AppFactory>
    {
        private readonly AppFactory _app;

        public AccountTests(AppFactory app)
        {
            _app = app;
        }

        [Fact]
        public async Task SignUp_stores_the_employee_and_a_taken_email_is_refused()
        {
            var client = await _app.SignUp("ann", companyId: 2);

            Assert.Equal(2, _app.Query(db => db.Employees.Single(e => e.Email == "ann@mail.test").CompanyId));
            // The stored password is the hash, never the typed secret.
            Assert.NotEqual("secret", _app.Query(db => db.User.Single(u => u.Email == "ann@mail.test").Password));
            Assert.Contains("ann@mail.test", await client.GetAsync("/Account/LeftNav").Body());
            // isEmailExists renders false for a taken email and true for a free one.
            Assert.Equal("false", await client.GetStringAsync("/Account/isEmailExists?Email=ann@mail.test"));
            Assert.Equal("true", await client.GetStringAsync("/Account/isEmailExists?Email=nobody@mail.test"));
            // A fresh client has no cookie; a taken email re-renders the form with the error and
            // the seeded company titles.
            string again = await _app.NewClient().Post("/Account/SignUp", ("Email", "ann@mail.test"), ("Password", "x"), ("Name", "Ann")).Body();
            Assert.Contains("This username already exits.", again);
            Assert.Contains("Sindh Bank Karachi", again);

            // Company 999 breaks the Employee foreign key, so the catch branch re-renders with the
            // department list, which contains the seeded Accounts title.
            string failed = await _app.NewClient().Post("/Account/SignUp", ("Email", "abe@mail.test"), ("Password", "x"), ("Name", "abe"),
                ("CompanyId", "999"), ("DepartmentId", "1"), ("DesignationId", "1")).Body();
            Assert.Contains("Accounts", failed);
            // Signing up abe again succeeds only because the failed attempt's transaction rolled
            // back its User row.
            await _app.SignUp("abe");
        }

        [Fact]
        public async Task SignIn_needs_the_right_password_and_SignOut_drops_the_cookie()
        {
            await _app.SignUp("ben");
            var client = _app.NewClient();

            // A wrong password leaves the client anonymous, so the home page redirects; the right
            // one answers with a redirect and sets the cookie, after which the home page returns
            // 200.
            Assert.Contains("Invalid Username/Password.", await client.Post("/Account/SignIn", ("Email", "ben@mail.test"), ("Password", "wrong")).Body());
            Assert.Equal(HttpStatusCode.Redirect, (await client.GetAsync("/Home/Index")).StatusCode);
            Assert.Equal(HttpStatusCode.Redirect, (await client.Post("/Account/SignIn", ("Email", "ben@mail.test"), ("Password", "secret"))).StatusCode);
            Assert.Equal(HttpStatusCode.OK, (await client.GetAsync("/Home/Index")).StatusCode);

            // SignOut redirects to the relative sign-in path; after that the cookie challenge
            // redirects the home page to the absolute login URL.
            Assert.Equal("/Account/SignIn", (await client.GetAsync("/Account/SignOut")).Headers.Location?.OriginalString);
            Assert.StartsWith("http://localhost/Account/SignIn", (await client.GetAsync("/Home/Index")).Headers.Location?.ToString());
        }

        [Fact]
        public async Task ChangePassword_needs_the_current_password()
        {
            var client = await _app.SignUp("cat");

            // A wrong current password is refused, the right one updates, and the stored value is
            // a hash rather than other.
            Assert.Contains("Entered password is incorrect!", await client.Post("/Account/ChangePassword", ("Password", "wrong"), ("NewPassword", "other")).Body());
            Assert.Contains("Password has been updated sucessfully.", await client.Post("/Account/ChangePassword", ("Password", "secret"), ("NewPassword", "other")).Body());
            Assert.NotEqual("other", _app.Query(db => db.User.Single(u => u.Email == "cat@mail.test").Password));

            // A client without a cookie proves that the old password no longer signs in and the
            // new one does.
            var fresh = _app.NewClient();
            Assert.Contains("Invalid Username/Password.", await fresh.Post("/Account/SignIn", ("Email", "cat@mail.test"), ("Password", "secret")).Body());
            Assert.Equal(HttpStatusCode.Redirect, (await fresh.Post("/Account/SignIn", ("Email", "cat@mail.test"), ("Password", "other"))).StatusCode);
        }

        [Fact]
        public async Task LeftNav_leads_to_every_job_and_the_layout_loads_it()
        {
            var client = await _app.SignUp("dan");

            string nav = await client.GetAsync("/Account/LeftNav").Body();
            // Every link the partial must offer, matched as an exact href attribute.
            foreach (string link in new[] { "/Home/Index", "/MutualTransferRequests", "/MutualTransferRequests/Create", "/Transfers/Index", "/Messages", "/Account/ChangePassword", "/Account/SignOut" })
            {
                Assert.Contains($"href=\"{link}\"", nav);
            }
            // Another page's layout pulls in the LeftNav partial, and the error page shows a
            // Request ID label.
            Assert.Contains("/Account/LeftNav", await client.GetAsync("/Home/Privacy").Body());
            Assert.Contains("Request ID", await client.GetAsync("/Home/Error").Body());
        }
    }
}
