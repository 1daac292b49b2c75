/*
 * Provides one-to-one messaging between employees. Index renders the chat page, Conversations
 * returns the thread with one other employee as a partial view, and SendMessage stores a new
 * message and answers with JSON. Each action resolves the signed-in employee from the Name claim
 * through UserService, and that employee is always the sender or a participant.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Mutual_Transfer_Project.Data;
using Mutual_Transfer_Project.Models;
using System;
using System.Linq;
using Microsoft.EntityFrameworkCore;
using System.Security.Claims;

namespace Mutual_Transfer_Project.Controllers
{
    [Authorize]
    public class MessagesController : Controller
    {
        private readonly ApplicationDbContext _context;

        public MessagesController(ApplicationDbContext context)
        {
            _context = context;
        }
        /// <summary>
        /// The reciverid and name query values are passed straight to the view through ViewBag,
        /// together with every employee except the current one as possible chat partners.
        /// </summary>
        public IActionResult Index(int reciverid, string name)
        {
            var UserName = HttpContext?.User.Claims.FirstOrDefault(c => c.Type == ClaimTypes.Name).Value;
            UserService service = new UserService(_context);
            var CurrentUser = service.GetUserByEmail(UserName);
            var LogedInEmployee = service.GetEmployeeByUser(CurrentUser);
            ViewBag.reciverid = reciverid;
            ViewBag.name = name;
            ViewBag.EmployeesList = _context.Employees.Where(x => x.ID != LogedInEmployee.ID).ToList();

            return View();
        }

        public IActionResult Conversations(int employeeId)
        {
            var UserName = HttpContext?.User.Claims.FirstOrDefault(c => c.Type == ClaimTypes.Name).Value;
            UserService service = new UserService(_context);
            var CurrentUser = service.GetUserByEmail(UserName);
            var LogedInEmployee = service.GetEmployeeByUser(CurrentUser);
            // Passed to the partial view so it can tell the current employee's own messages apart
            // from the other person's.
            ViewBag.LogedInEmployeeId = LogedInEmployee.ID;
            // Keeps a message when both its sender and its receiver are in the pair {employeeId,
            // current employee}. With current 5 and employeeId 9, the thread holds 5→9 and 9→5,
            // and also 5→5 and 9→9. Ordering by ID gives insertion order.
            var events = _context.Messages.Include(x => x.Sender).Include(x => x.Reciever).Where(x => (x.SenderId == employeeId || x.SenderId == LogedInEmployee.ID)
                                                                                                    && (x.RecieverId == employeeId || x.RecieverId == LogedInEmployee.ID)).OrderBy(x => x.ID).ToList();

            return PartialView("_Conversation", events);
        }


        /// <summary>
        /// Only POST requests with a valid antiforgery token are accepted.
        /// </summary>
        [HttpPost]
        [ValidateAntiForgeryToken]
        public IActionResult SendMessage(int recieverId, string text)
        {
            var UserName = HttpContext?.User.Claims.FirstOrDefault(c => c.Type == ClaimTypes.Name).Value;
            UserService service = new UserService(_context);
            var CurrentUser = service.GetUserByEmail(UserName);
            var LogedInEmployee = service.GetEmployeeByUser(CurrentUser);
            var message = new Message()
            {
                SenderId = LogedInEmployee.ID,
                RecieverId = recieverId,
                Text = text,
                DateTime = DateTime.Now.ToShortDateString() + " " +  DateTime.Now.ToShortTimeString(),
                IsRead = false
            };
            _context.Add(message);
            _context.SaveChanges();
            // The JSON "OK" is returned only after SaveChanges completes.
            return Json("OK");
        }
    }
}
