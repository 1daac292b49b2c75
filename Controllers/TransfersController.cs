/*
 * Lists the transfers that involve the signed-in user's employee record, newest first, to
 * signed-in users only. It follows the Name claim to the User and then to the Employee to match
 * transfers.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Mutual_Transfer_Project.Data;
using Mutual_Transfer_Project.Models;
using System.Security.Claims;

namespace Mutual_Transfer_Project.Controllers
{
    /// <summary>
    /// Anonymous requests are challenged and sent to the login path set in Program.cs, so Index can
    /// count on a Name claim.
    /// </summary>
    [Authorize]
    public class TransfersController : Controller
    {
        private readonly ApplicationDbContext _context;

        public TransfersController(ApplicationDbContext context)
        {
            _context = context;
        }

        // GET: Transfers
        public IActionResult Index()
        {
            // The ! operators only silence warnings; if the claim were missing, .Value would still
            // throw here.
            var UserName = HttpContext?.User.Claims.FirstOrDefault(c => c.Type == ClaimTypes.Name)!.Value;
            UserService service = new UserService(_context);
            User CurrentUser = service.GetUserByEmail(UserName!);
            // GetEmployeeByUser returns null for a user without an employee row, and employee.ID
            // below would then throw.
            Employee employee = service.GetEmployeeByUser(CurrentUser);

            // A transfer matches when this employee is on either side, compared by employee ID
            // rather than user ID.
            var transfers = _context.Transfers
                .Where(x => x.InitiatedById == employee.ID || x.TransferWithId == employee.ID)
                .OrderByDescending(x => x.Date);
            return View(transfers.ToList());
        }
    }
}
