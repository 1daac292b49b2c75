/*
 * Serves the signed-in employee's home page of mutual transfer requests and records their replies
 * to them. Every action first maps the Name claim to a user and then to an employee through
 * UserService, and uses that employee's ID to filter or stamp rows. A reply is stored as a new
 * MutualTransferRequest whose ResponceId points at the request being answered. So only rows with a
 * null ResponceId are listed as open requests. AcceptRequest and Transfer run the same steps, and
 * both always end by redirecting back to Index, with the outcome left in TempData.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using Mutual_Transfer_Project.Data;
using Mutual_Transfer_Project.Models;
using System;
using System.Diagnostics;
using System.Linq;

namespace Mutual_Transfer_Project.Controllers
{
    /// <summary>
    /// Every action requires an authenticated user, because each one reads the Name claim to find
    /// the current employee.
    /// </summary>
    [Authorize]
    public class HomeController : Controller
    {
        private readonly ILogger<HomeController> _logger;
        private readonly ApplicationDbContext _context;
        public HomeController(ILogger<HomeController> logger, ApplicationDbContext context)
        {
            _context = context;
            _logger = logger;
        }

        public IActionResult Index()
        {
            // The Name claim value is passed to GetUserByEmail, so it is used as the user's email.
            var UserName = HttpContext?.User.Claims.FirstOrDefault(c => c.Type == System.Security.Claims.ClaimTypes.Name).Value;
            UserService service = new UserService(_context);
            var CurrentUser = service.GetUserByEmail(UserName);
            var LogedInEmployee = service.GetEmployeeByUser(CurrentUser);
            // Lists only top-level requests (ResponceId null) posted by other employees and not
            // yet accepted; IsAccepted != true also keeps rows where it is null. The Include chain
            // loads city, province, country, employee, company and response so the view can show
            // them without further queries.
            var TransferRequests = _context.MutualTransferRequests.Include(m => m.City).Include(m => m.City.Province).Include(m => m.Employee).Include(m => m.Employee.Company).Include(m => m.City.Province.Country).Include(m=>m.Responce).Where(x => x.ResponceId == null && x.EmployeeId != LogedInEmployee.ID && x.IsAccepted != true);
            ViewBag.TransferRequests = TransferRequests.ToList();
            return View();
        }

        public ActionResult AcceptRequest(int id)
        {
            try
            {
                var UserName = HttpContext?.User.Claims.FirstOrDefault(c => c.Type == System.Security.Claims.ClaimTypes.Name).Value;
                UserService service = new UserService(_context);
                var CurrentUser = service.GetUserByEmail(UserName);
                var LogedInEmployee = service.GetEmployeeByUser(CurrentUser);
                // Null when no request has this id; the code then skips every branch and redirects
                // with no TempData message.
                var request = _context.MutualTransferRequests.Where(x => x.ID == id).FirstOrDefault();
                // Looks for a reply this employee has already made to the request. Selecting an
                // int makes FirstOrDefault return 0 when none exists, so an existing reply ID of 5
                // stops the insert, while 0 lets it go ahead.
                var checkexistance = _context.MutualTransferRequests.Where(x => x.EmployeeId == LogedInEmployee.ID && x.ResponceId == id).Select(x => x.ID).FirstOrDefault();
                
                if (request != null)
                {
                    if (checkexistance > 0)
                    {
                        TempData["error"] = "You have already requested for this transfer.";
                    }
                    else
                    {
                        // The reply takes its city from the replying employee's company and copies
                        // the designation and department from the original request. Its ResponceId
                        // links it back to that request, which keeps it out of the Index listing.
                        var requestsubmit = new MutualTransferRequest()
                        {
                            EmployeeId = LogedInEmployee.ID,
                            Date = DateTime.Now,
                            CityId = LogedInEmployee.Company.CityId,
                            Description = LogedInEmployee.Name + " wants mutual transfer.",
                            ResponceId = request.ID,
                            DesignationId = request.DesignationId,
                            DepartmentId = request.DepartmentId
                        };
                        _context.Add(requestsubmit);
                        _context.SaveChanges();
                        TempData["message"] = "Your request has been submitted sucessfully.";
                    }
                }
            }
            catch (Exception ex)
            {

                // Any exception, such as a failed SaveChanges, becomes an error message on the
                // redirected Index page rather than an error response.
                TempData["error"] = ex.Message;
                return Redirect("/Home/Index");
            }
            return Redirect("/Home/Index");
        }

        /// <summary>
        /// Performs exactly the same lookup, duplicate check and insert as AcceptRequest.
        /// </summary>
        public ActionResult Transfer(int id)
        {
            try
            {
                var UserName = HttpContext?.User.Claims.FirstOrDefault(c => c.Type == System.Security.Claims.ClaimTypes.Name).Value;
                UserService service = new UserService(_context);
                var CurrentUser = service.GetUserByEmail(UserName);
                var LogedInEmployee = service.GetEmployeeByUser(CurrentUser);
                var request = _context.MutualTransferRequests.Where(x => x.ID == id).FirstOrDefault();
                var checkexistance = _context.MutualTransferRequests.Where(x => x.EmployeeId == LogedInEmployee.ID && x.ResponceId == id).Select(x => x.ID).FirstOrDefault();
                
                if (request != null)
                {
                    if (checkexistance > 0)
                    {
                        TempData["error"] = "You have already requested for this transfer.";
                    }
                    else
                    {
                        var requestsubmit = new MutualTransferRequest()
                        {
                            EmployeeId = LogedInEmployee.ID,
                            Date = DateTime.Now,
                            CityId = LogedInEmployee.Company.CityId,
                            Description = LogedInEmployee.Name + " wants mutual transfer.",
                            ResponceId = request.ID,
                            DesignationId = request.DesignationId,
                            DepartmentId = request.DepartmentId
                        };
                        _context.Add(requestsubmit);
                        _context.SaveChanges();
                        TempData["message"] = "Your request has been submitted sucessfully.";
                    }
                }
            }
            catch (Exception ex)
            {

                TempData["error"] = ex.Message;
                return Redirect("/Home/Index");
            }
            return Redirect("/Home/Index");
        }

        public IActionResult Privacy()
        {
            return View();
        }

        /// <summary>
        /// Turns off response caching so each error page shows the RequestId of its own failing
        /// request.
        /// </summary>
        [ResponseCache(Duration = 0, Location = ResponseCacheLocation.None, NoStore = true)]
        public IActionResult Error()
        {
            // Uses the current Activity ID when one exists, and otherwise the request's
            // TraceIdentifier.
            return View(new ErrorViewModel { RequestId = Activity.Current?.Id ?? HttpContext.TraceIdentifier });
        }
    }
}
