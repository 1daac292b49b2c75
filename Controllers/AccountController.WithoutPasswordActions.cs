/*
 * Serves the sign-up, sign-in, sign-out and navigation-partial actions of the account controller,
 * all backed by the injected ApplicationDbContext. Sign-up checks the email through isEmailExists.
 * Inside one transaction it then saves a User with a hashed password and an Employee pointing at
 * that user's new ID, and finally issues a cookie. Sign-in looks the user up by email through
 * UserService and verifies the typed password against the stored hash before issuing the same
 * three claims. The name claim carries the email, which LeftNav reads back to find the user for
 * the partial view.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Rendering;
using Microsoft.EntityFrameworkCore.Internal;
using Microsoft.AspNetCore.Http;
using System.Linq;
using Mutual_Transfer_Project.Models;
using Mutual_Transfer_Project.Data;
using Microsoft.AspNetCore.Authentication.Cookies;
using System.Security.Claims;
using Microsoft.AspNetCore.Authentication;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Mutual_Transfer_Project.Controllers
{
    public class AccountController : Controller
    {

        /// <summary>
        /// Request-scoped context shared by every action; the UserService instances built below
        /// wrap this same context, so what they load is tracked here too.
        /// </summary>
        private readonly ApplicationDbContext _context;

        public AccountController(ApplicationDbContext context)
        {
            _context = context;
        }
        // GET
        public ActionResult SignUp()
        {
            // Adds an unsaved placeholder with ID 0 to the real countries, then sorts by ID so it
            // comes first: seeded country 1 plus placeholder 0 gives the order 0, 1, and the list
            // opens on the prompt.
            List<Country> temp = _context.Countries.ToList();
            Country x = new Country { ID = 00, Title = "Select Country" };
            temp.Add(x);

            ViewBag.DepartmentId = new SelectList(_context.Departments, "ID", "Title");
            ViewBag.DesignationId = new SelectList(_context.Designations, "ID", "Title");
            ViewBag.CountryId = new SelectList(temp.OrderBy(x => x.ID).ToList(), "ID", "Title");
            ViewBag.Companies = new SelectList(_context.Companies, "ID", "Title");
            return View();
        }

        // GET
        public bool isEmailExists(string Email)
        {
            // Returns true when some user already has this email and false when none does; because
            // the test is IsNullOrEmpty, a stored empty email also reads as absent.
            var Username = _context.User.Where(x => x.Email == Email).Select(x => x.Email).FirstOrDefault();
            if (string.IsNullOrEmpty(Username)){
                return false;
            }
            else return true;
       }
        [HttpPost]
        public async Task<IActionResult> SignUp(User vm, int CompanyId, int DesignationId, int DepartmentId, string Name)
        {
            {
                // A taken email re-renders the form with the lists rebuilt, because ViewBag values
                // do not carry over from the GET request.
                if (isEmailExists(vm.Email))
                {
                    ModelState.AddModelError("", "This username already exits.");
                    List<Country> temp = _context.Countries.ToList();
                    Country x = new Country { ID = 00, Title = "Select Country" };
                    temp.Add(x);
                    ViewBag.DepartmentId = new SelectList(_context.Departments, "ID", "Title");
                    ViewBag.DesignationId = new SelectList(_context.Designations, "ID", "Title");
                    ViewBag.CountryId = new SelectList(temp.OrderBy(x => x.ID).ToList(), "ID", "Title");
                    return View();
                }
                else{
                    try
                    {
                        // Both inserts share this transaction; if anything throws before
                        // CommitAsync, disposing it rolls back, so a failed Employee insert leaves
                        // no User row behind.
                        using var transaction = await _context.Database.BeginTransactionAsync();
                        // Hashing happens before Add, so only the hash reaches the database, and
                        // from here on vm.Password holds that hash.
                        vm.Password = UserService.HashPassword(vm, vm.Password);
                        _context.Add(vm);
                        // This first save makes the database assign vm.ID, which the Employee
                        // below needs as its UserId.
                        await _context.SaveChangesAsync();

                        Employee m = new Employee
                        {
                            Email = vm.Email,
                            UserId = vm.ID,
                            CompanyId = CompanyId,
                            DesignationId = DesignationId,
                            DepartmentId = DepartmentId,
                            Name = Name
                        };
                
                        _context.Add(m);
                        await _context.SaveChangesAsync();
                        await transaction.CommitAsync();
                        UserService s = new UserService(_context);
                        // FindUser uses only vm.Email, the address that was just saved.
                        var CurrentUser = s.FindUser(vm);
                        if (CurrentUser != null)
                        {
                            // vm.Password already holds the saved hash, so this compares the
                            // stored hash with that same hash rather than checking a typed
                            // password.
                            if (vm.Password == CurrentUser.Password)
                            {
                                // Name and Email both carry the email; LeftNav and other
                                // controllers read the Name claim to find the user again.
                                var claims = new List<Claim>
                                {
                                    new Claim(ClaimTypes.Name, vm.Email),
                                    new Claim(ClaimTypes.Email, vm.Email),
                                    new Claim(ClaimTypes.Role, "User")
                                };
                                var identity = new ClaimsIdentity(claims, CookieAuthenticationDefaults.AuthenticationScheme);
                                // The cookie survives browser restarts and expires 12 hours from
                                // now; refresh is disallowed here, unlike in SignIn.
                                var authProperties = new AuthenticationProperties
                                {
                                    ExpiresUtc = System.DateTimeOffset.Now.AddHours(12),
                                    AllowRefresh = false,
                                    IsPersistent = true,
                                    IssuedUtc = System.DateTime.Now,
                                    RedirectUri = "~/SignIn"
                                };
                                var principal = new ClaimsPrincipal(identity);
                                await HttpContext.SignInAsync
                                (CookieAuthenticationDefaults.AuthenticationScheme, principal, authProperties);
                                return Redirect("/Home/Index");
                            }
                            else
                            {
                                ModelState.AddModelError("", "Invalid Username/Password.");
                                ViewBag.Companies = new SelectList(_context.Companies, "ID", "Title");
                                return View();
                            }
                        }
                        else
                        {
                            ModelState.AddModelError("", "Invalid Username/Password.");
                            ViewBag.Companies = new SelectList(_context.Companies, "ID", "Title");
                            return View();
                        }
                    }
                    catch (System.Exception ex)
                    {
                        // Any failure, including a rolled-back insert, shows the exception message
                        // as a model error and re-renders the form.
                        ModelState.AddModelError("", ex.Message);
                        ViewBag.DepartmentId = new SelectList(_context.Departments, "ID", "Title");
                        ViewBag.DesignationId = new SelectList(_context.Designations, "ID", "Title");
                        ViewBag.Companies = new SelectList(_context.Companies, "ID", "Title");
                        return View();
                    }
                }
            }
        }
        public ActionResult SignIn(string ReturnUrl)
        {
            return View();
        }
        [HttpPost]
        public async Task<IActionResult> SignIn(User vm)
        {
            // A missing user and a wrong password both end in the same ViewBag.Error text.
            UserService s = new UserService(_context);
            var CurrentUser = s.FindUser(vm);
            if (CurrentUser!=null)
                { 
            // IsPasswordRight checks the typed password against the stored hash; a null password
            // counts as wrong.
            if (UserService.IsPasswordRight(CurrentUser, vm.Password))
            {
                var claims = new List<Claim>
                {
                            new Claim(ClaimTypes.Name, vm.Email),
                            new Claim(ClaimTypes.Email, vm.Email),
                            new Claim(ClaimTypes.Role, "User")
                        };                  
                var identity = new ClaimsIdentity(claims, CookieAuthenticationDefaults.AuthenticationScheme);
                // Same 12-hour persistent cookie as sign-up, but with refresh allowed.
                var authProperties = new AuthenticationProperties
                {
                    ExpiresUtc = System.DateTimeOffset.Now.AddHours(12),
                    AllowRefresh = true,
                    IsPersistent = true,
                    IssuedUtc = System.DateTime.Now,
                    RedirectUri = "~/SignIn"
                };
                var principal = new ClaimsPrincipal(identity);

                await HttpContext.SignInAsync
                    (CookieAuthenticationDefaults.AuthenticationScheme, principal, authProperties);


                return RedirectToAction("Index", "Home");
            }
             {
                    ViewBag.Error = "Invalid Username/Password.";
                    return View();
                }
             }
            else
            {
                ViewBag.Error = "Invalid Username/Password.";
                return View();
            }
        }
        public async Task < IActionResult > SignOut()
        {
            // Signs out of the default scheme, which Program.cs sets to cookies, so the
            // authentication cookie is removed.
            await HttpContext.SignOutAsync();
            return RedirectToAction("SignIn", "Account");

        }

        public ActionResult LeftNav()
        {
            // The Name claim holds the email; with no signed-in user the claim is absent and the
            // value is null.
            var strUserId = HttpContext?.User.Claims.FirstOrDefault(c => c.Type == ClaimTypes.Name)?.Value;

            UserService s = new UserService(_context);
            User user = s.GetUserByEmail(strUserId);

            return  PartialView("_LeftNav",user);
        }
    }
}
