/*
 * Handles the whole account workflow: registration, password recovery by email, password change,
 * sign-in, sign-out and the navigation partial. Users are read and written through
 * ApplicationDbContext and UserService. Registration runs a User insert and an Employee insert in
 * one transaction, then signs the new user in with a cookie whose name claim is the email. Later
 * actions find the current user by reading that claim and calling GetUserByEmail, so the claim
 * must stay equal to User.Email. Passwords are only written through UserService.HashPassword and
 * only checked through IsPasswordRight.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Claims;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Authentication.Cookies;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Rendering;
using Microsoft.AspNetCore.Routing;
using Microsoft.EntityFrameworkCore;
using Mutual_Transfer_Project.Data;
using Mutual_Transfer_Project.Models;
using System.Net;
using System.Net.Mail;
using System.Security.Cryptography;
namespace Mutual_Transfer_Project.Controllers
{
    public class AccountController : Controller
    {
        private readonly ApplicationDbContext _context;
        public AccountController(ApplicationDbContext context)
        {
            _context = context;
        }
        public ActionResult SignUp()
        {
            // Real countries plus an unsaved placeholder with ID 0; ordering by ID puts the
            // placeholder first, so seeded country 1 and placeholder 0 appear as 0, 1.
            var countries = _context.Countries.ToList();
            var country = new Country() { ID = 0, Title = "Select Country" };
            countries.Add(country);
            ViewBag.DepartmentId = new SelectList(_context.Departments, "ID", "Title");
            ViewBag.DesignationId = new SelectList(_context.Designations, "ID", "Title");
            ViewBag.CountryId = new SelectList(countries.OrderBy(x => x.ID).ToList(), "ID", "Title");
            ViewBag.Companies = new SelectList(_context.Companies, "ID", "Title");
            return View();
        }
        /// <summary>
        /// Returns true when no user has this email and false when one does, so SignUp treats false
        /// as taken. Being a public action, it also answers GET /Account/isEmailExists, rendering
        /// the bool as text.
        /// </summary>
        public Boolean isEmailExists(string Email)
        {
            string data = _context.User.Where(x => x.Email == Email).Select(x => x.Email).FirstOrDefault();
            if (string.IsNullOrEmpty(data))
            {
                return true;
            }
            else
            {
                return false;
            }


        }
        [HttpPost]
        public async Task<IActionResult> SignUp(User vm,int CompanyId,int DesignationId,int DepartmentId,string Name)
        {
            // False means the email is taken; all four lists are rebuilt because ViewBag values
            // are per request.
            if (isEmailExists(vm.Email) == false)
            {
                ModelState.AddModelError("", "This username already exits.");

                var countries = _context.Countries.ToList();
                var country = new Country() { ID = 0, Title = "Select Country" };
                countries.Add(country);
                ViewBag.DepartmentId = new SelectList(_context.Departments, "ID", "Title");
                ViewBag.DesignationId = new SelectList(_context.Designations, "ID", "Title");
                ViewBag.CountryId = new SelectList(countries.OrderBy(x => x.ID).ToList(), "ID", "Title");
                ViewBag.Companies = new SelectList(_context.Companies, "ID", "Title");
                return View();
            }//End of If

            try
            {
                // If anything below throws before CommitAsync, disposing the transaction rolls
                // back both inserts, so a bad CompanyId leaves no orphan User.
                using var transaction = await _context.Database.BeginTransactionAsync();
                // Hashing happens before Add, so only the hash is stored, and vm.Password holds
                // that hash from here on.
                vm.Password = UserService.HashPassword(vm, vm.Password);
                _context.Add(vm);
                // This first save makes the database assign vm.ID, which becomes the Employee's
                // UserId.
                await _context.SaveChangesAsync();
                Employee employee = new Employee();
                employee.Email = vm.Email;
                employee.UserId = vm.ID;
                employee.CompanyId = CompanyId;
                employee.DesignationId = DesignationId;
                employee.DepartmentId = DepartmentId;
                employee.Name = Name;



                _context.Add(employee);
                await _context.SaveChangesAsync();
                await transaction.CommitAsync();
                UserService service = new UserService(_context);

                var CurrentUser = service.FindUser(vm);

                // vm.Password is already the stored hash, so this check passes whenever FindUser
                // returns the user just saved.
                if (CurrentUser != null && vm.Password == CurrentUser.Password)
                {
                    List<Claim> claims = new List<Claim>()
            {

            new Claim(ClaimTypes.Name,vm.Email),
            new Claim(ClaimTypes.Email,vm.Email),
            new Claim(ClaimTypes.Role, "User")
            };
                    ClaimsIdentity identity = new ClaimsIdentity(claims, CookieAuthenticationDefaults.AuthenticationScheme);
                    // A persistent cookie lasting 12 hours with refresh disallowed; the Name claim
                    // set above is what ChangePassword and LeftNav look up.
                    AuthenticationProperties authProperties = new AuthenticationProperties()
                    {
                        ExpiresUtc = DateTimeOffset.Now.AddHours(12),
                        AllowRefresh = false,
                        IsPersistent = true,
                        IssuedUtc = DateTime.Now,
                        RedirectUri = "~/SignIn"
                    };

                    ClaimsPrincipal principal = new ClaimsPrincipal(identity);
                    await HttpContext.SignInAsync(CookieAuthenticationDefaults.AuthenticationScheme, principal, authProperties);
                    return Redirect("/Home/Index");
                }//End of if
                // Reached only when the lookup or hash comparison fails after the commit; the user
                // and employee stay saved.
                ModelState.AddModelError("", "Invalid Username/Password.");
                ViewBag.Companies = new SelectList(_context.Companies, "ID", "Title");
                return View();
            }//End of try
            catch (Exception ex)
            {
                // Failed inserts land here after rollback; the message is shown and the
                // department, designation and company lists are rebuilt.
                ModelState.AddModelError("", ex.Message);
                ViewBag.DepartmentId = new SelectList(_context.Departments, "ID", "Title");
                ViewBag.DesignationId = new SelectList(_context.Designations, "ID", "Title");
                ViewBag.Companies = new SelectList(_context.Companies, "ID", "Title");
                return View();
            }//End of catch
        }

        public ActionResult ForgotPassword()
        {
            return View();
        }

        [HttpPost]
        public IActionResult ForgotPassword(User vm)
        {
            // Email holds the matching User entity, or null when no user has the submitted
            // address.
            var Email = _context.User.Where(x => x.Email == vm.Email).FirstOrDefault();
            if (Email != null)
            {
                MailAddress mailAddress = new MailAddress("recovery@mail.example", "Password Recovery");
                 MailAddress toAddress = new MailAddress(Email.Email);
                // Nine random bytes encode to a 12-character Base64 string (72 bits at 6 bits per
                // character, no padding), which becomes the new password.
                string password = Convert.ToBase64String(RandomNumberGenerator.GetBytes(9));
                string body = "Your Password is :" + password;
                // Host and Port come from the Smtp configuration section; int.Parse throws if Port
                // is missing or not a number.
                IConfiguration smtpSettings = HttpContext.RequestServices.GetRequiredService<IConfiguration>().GetSection("Smtp");
                using SmtpClient smtp = new SmtpClient
                {
                    Host = smtpSettings["Host"],
                    Port = int.Parse(smtpSettings["Port"]),
                    EnableSsl = true,
                    DeliveryMethod = SmtpDeliveryMethod.Network,
                    UseDefaultCredentials = false,
                    Credentials = new NetworkCredential(mailAddress.Address, "SMTP_PASSWORD")
                };
                using (var message = new MailMessage(mailAddress, toAddress)
                {
                    Subject = "Forgot Password ",
                    Body = body
                })
                {
                    // Mail is sent before the stored password changes, so a send failure returns
                    // the form with the error and keeps the old password.
                    try
                    {
                        smtp.Send(message);
                    }
                    catch (Exception ex)
                    {
                        ModelState.AddModelError("Email", ex.Message);
                        return View(vm);
                    }


                }
                // Only the hash of the mailed password is stored; SaveChanges writes the tracked
                // user.
                Email.Password = UserService.HashPassword(Email, password);
                _context.SaveChanges();

                // The success notice travels as a model error with an empty key on the re-rendered
                // empty form.
                ModelState.AddModelError("", "Please check email to retrive password.");
            }
            else
            {
                ModelState.AddModelError("Email", "User not found.");
                return View(vm);
            }
            return View();
        }
        public ActionResult ChangePassword()
        {
            return View();
        }

        [HttpPost]


        public IActionResult ChangePassword(User vm,string NewPassword)
        {
            // The account to change comes from the Name claim, not the form; vm.Password is the
            // current password, typed again as a check.
            string UserName = this.HttpContext?.User.Claims.FirstOrDefault(c => c.Type == ClaimTypes.Name)?.Value;
            var currentUser = new UserService(_context).GetUserByEmail(UserName);
            // A missing user and a wrong current password both fall to the same error on the
            // Password field.
            if (currentUser != null && UserService.IsPasswordRight(currentUser, vm.Password))
            {
                // The new password is hashed with the same user; the old hash is replaced and the
                // form is re-rendered empty.
                currentUser.Password = UserService.HashPassword(currentUser, NewPassword);
                _context.Update(currentUser);
                _context.SaveChanges();
                ModelState.AddModelError("", "Password has been updated sucessfully.");
            }
            else
            {
                ModelState.AddModelError("Password", "Entered password is incorrect!");
                return View(vm);
            }

            return View();
        }

        public ActionResult SignIn(string ReturnUrl)
        {
            return View();
        }

        [HttpPost]
        public async Task<IActionResult> SignIn(User vm)
        {

           UserService service = new UserService(_context);
           
            var CurrentUser = service.FindUser(vm);

            // A missing user and a wrong password take the same path to the error below.
            if (CurrentUser!=null && UserService.IsPasswordRight(CurrentUser, vm.Password))
            {
                List<Claim> claims = new List<Claim>()
            {

            new Claim(ClaimTypes.Name,vm.Email),
            new Claim(ClaimTypes.Email,vm.Email),
            new Claim(ClaimTypes.Role, "User")
            };
                ClaimsIdentity identity = new ClaimsIdentity(claims, CookieAuthenticationDefaults.AuthenticationScheme);
                // A persistent 12-hour cookie with refresh allowed, unlike the one issued at
                // registration.
                AuthenticationProperties authProperties = new AuthenticationProperties()
                {
                    ExpiresUtc = DateTimeOffset.Now.AddHours(12),
                    AllowRefresh = true,
                    IsPersistent = true,
                    IssuedUtc = DateTime.Now,
                    RedirectUri = "~/SignIn"
                };

                ClaimsPrincipal principal = new ClaimsPrincipal(identity);
                await HttpContext.SignInAsync(CookieAuthenticationDefaults.AuthenticationScheme, principal, authProperties);
                return RedirectToAction("Index","Home");
            }//End of if
            // The error is set both in ViewBag.Error and as a model error, so either can be shown.
            ViewBag.Error = "Invalid Username/Password.";
            ModelState.AddModelError("", "Invalid Username/Password.");
            return View();

        }
        public async Task<IActionResult> SignOut()
        {
            await HttpContext.SignOutAsync();
            return RedirectToAction("SignIn", "Account");

        }
        public ActionResult LeftNav()
        {
            // Reads the email from the Name claim; with no signed-in user it is null, and the
            // partial gets whatever GetUserByEmail returns for that.
            string UserName = this.HttpContext?.User.Claims.FirstOrDefault(c => c.Type == ClaimTypes.Name)?.Value;

            UserService service = new UserService(_context);

            var CurrentUser = service.GetUserByEmail(UserName);
            return PartialView("_LeftNav", CurrentUser);
        }
    }
}
