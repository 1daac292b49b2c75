/*
 * Configures the web host with MVC views, an SQLite-backed ApplicationDbContext, and cookie
 * authentication whose challenge sends users to /Account/SignIn. Before serving, it creates the
 * database schema and seed rows, then adds routing, authentication and authorization in that
 * order.
 */
using Microsoft.AspNetCore.Authentication.Cookies;
using Microsoft.EntityFrameworkCore;
using Mutual_Transfer_Project.Data;

var builder = WebApplication.CreateBuilder(args);

builder.Services.AddControllersWithViews();
builder.Services.AddDbContext<ApplicationDbContext>(options =>
    options.UseSqlite(builder.Configuration.GetConnectionString("DefaultConnection")));
builder.Services.AddAuthentication(CookieAuthenticationDefaults.AuthenticationScheme)
    .AddCookie(options => options.LoginPath = "/Account/SignIn");

var app = builder.Build();

using (var scope = app.Services.CreateScope())
{
    // EnsureCreated builds the schema and HasData rows only when the database does not exist yet;
    // it applies no migrations.
    scope.ServiceProvider.GetRequiredService<ApplicationDbContext>().Database.EnsureCreated();
}

if (!app.Environment.IsDevelopment())
{
    app.UseExceptionHandler("/Home/Error");
}

app.UseRouting();
// Authentication must run before authorization so that [Authorize] sees the user restored from the
// cookie.
app.UseAuthentication();
app.UseAuthorization();

app.MapControllerRoute(
    name: "default",
    pattern: "{controller=Home}/{action=Index}/{id?}");

app.Run();

public partial class Program { }
