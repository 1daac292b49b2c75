/*
 * Serves the mutual transfer pages for a signed-in employee: listing, creating, editing and
 * deleting their own requests, viewing requests that answer one of theirs, and accepting such an
 * answer. Most actions first resolve the current employee by passing the Name claim to
 * UserService.GetUserByEmail and then GetEmployeeByUser, and use that employee's ID to scope
 * queries. A request answers another through ResponceId, and an open request has no ResponceId and
 * is not accepted. Accepting an answer writes a Transfer row and then flags both linked requests
 * as accepted, in two separate saves.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Rendering;
using Microsoft.EntityFrameworkCore;
using Mutual_Transfer_Project.Data;
using Mutual_Transfer_Project.Models;
using Microsoft.AspNetCore.Http;
using System.Security.Claims;
using Microsoft.AspNetCore.Authorization;


namespace Mutual_Transfer_Project.Controllers
{
    /// <summary>
    /// Every action needs an authenticated user, and the claim lookups below rely on that user
    /// having a Name claim.
    /// </summary>
    [Authorize]
    public class MutualTransferRequestsController : Controller
    {
        /// <summary>
        /// One context per controller instance; each action builds its own UserService over this
        /// same context.
        /// </summary>
        private readonly ApplicationDbContext _context;

        public MutualTransferRequestsController(ApplicationDbContext context)
        {
            _context = context;
        }

        // GET: MutualTransferRequests
        public async Task<IActionResult> Index()
        {
            // The Name claim value is used as the email for the user lookup, and the resulting
            // employee's ID filters the query below.
            var UserName = HttpContext?.User.Claims.FirstOrDefault(c => c.Type == ClaimTypes.Name)!.Value;
            UserService service = new UserService(_context);
            User CurrentUser = service.GetUserByEmail(UserName!);
            Employee employee = service.GetEmployeeByUser(CurrentUser);


            // Keeps only the current employee's own requests that neither answer another request
            // nor are accepted. The Include chains load company and city, province and country for
            // display.
            var applicationDbContext = _context.MutualTransferRequests
                .Include(m => m.Employee)
                .Include(m => m.Employee.Company)
                .Include(m => m.City)
                .Include(m => m.City.Province)
                .Include(m => m.City.Province.Country)
                .Include(m => m.Responce)
                .Where(x => x.ResponceId == null && x.EmployeeId == employee.ID && x.IsAccepted != true);
            return View(await applicationDbContext.ToListAsync());
        }

        /// <summary>
        /// Lists the requests whose ResponceId equals id, that is, the answers to request id, but
        /// only when request id belongs to the current employee.
        /// </summary>
        public async Task<IActionResult> Responce(int id)
        {

            var UserName = HttpContext?.User.Claims.FirstOrDefault(c => c.Type == ClaimTypes.Name)!.Value;
            UserService service = new(_context);
            User CurrentUser = service.GetUserByEmail(UserName!);
            Employee employee = service.GetEmployeeByUser(CurrentUser);

           // The ResponceId > 0 test makes an id of 0 or less return an empty list. Filtering on
           // x.Responce.EmployeeId makes the query join to the answered request.
           var responcess = _context.MutualTransferRequests
                .Include(m => m.Employee)
                .Include(m => m.Employee.Company)
                .Include(m => m.City.Province.Country)
                .Include(m => m.City)
                .Where(x => x.ResponceId == id && x.ResponceId > 0 && x.IsAccepted !=true && x.Responce.EmployeeId == employee.ID);

             return View(await responcess.ToListAsync());
        }
        /// <summary>
        /// The id is that of the answering request. The current employee must own the request it
        /// answers, and that answered request must not yet be accepted.
        /// </summary>
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult AcceptTransfer(int id)
        {

            // If no request matches, the FirstOrDefault result is dereferenced through the
            // null-forgiving operators and throws. That exception, like any save failure, lands in
            // the catch and its message is shown on the Transfers page.
            try
            {
                var UserName = HttpContext?.User.Claims.FirstOrDefault(c => c.Type == ClaimTypes.Name)!.Value;
                UserService service = new(_context);
                User CurrentUser = service.GetUserByEmail(UserName!);
                Employee employee = service.GetEmployeeByUser(CurrentUser);

                //Find Employee Who is Sending Transfer Request.
                var Transfer_Request = _context.MutualTransferRequests.Include(x => x.Responce).Include(x => x.Responce.Employee.Company.City.Province.Country)
                    .Include(x => x.Employee).Include(x => x.Employee.Company.City.Province.Country)
                    .Where(x => x.ID == id && x.Responce.EmployeeId == employee.ID && x.Responce.IsAccepted != true).FirstOrDefault();

                //GET EMPLLOYEE WHICH CAN BE TRANSFER
                var InitiatedBy = Transfer_Request!.Responce!.Employee!.Name + " from "
                                    + Transfer_Request.Responce.Employee.Company.Title + ", " +
                                    Transfer_Request.Responce.Employee.Company.City.Title + ", " +
                                    Transfer_Request.Responce.Employee.Company.City.Province.Title + ", " +
                                    Transfer_Request.Responce.Employee.Company.City.Province.Country.Title;

                // Both descriptions read as "Name from Company, City, Province, Country".
                // TransferWith describes the employee who sent the answering request, and
                // InitiatedBy describes the current employee, who owns the answered one.
                var TransferWith = Transfer_Request.Employee!.Name + " from " + Transfer_Request.Employee.Company!.Title + ", " +
                                    Transfer_Request.Employee.Company!.City!.Title + ", " + Transfer_Request.Employee.Company.City.Province.Title + ", " +
                                    Transfer_Request.Employee.Company.City.Province.Country.Title;
                //CreateTransfer
                var Transfer = new Transfer()
                {
                    TransferWith = TransferWith,
                    TransferWithId = Transfer_Request.EmployeeId,
                    InitiatedBy = InitiatedBy,
                    InitiatedById = Transfer_Request.Responce.EmployeeId,
                    Date = DateTime.Now
                };
                // The Transfer is committed by its own save before the flags change, so a failure
                // in the second save leaves the Transfer row stored while both requests remain
                // unaccepted.
                _context.Add(Transfer);
                _context.SaveChanges();
                // Flagging both requests removes them from Index and Responce, and the
                // Responce.IsAccepted filter above stops the same pair from being accepted twice.
                Transfer_Request.IsAccepted = true;
                Transfer_Request.Responce.IsAccepted = true;
                //UPDATE TRANSFER REQUEST TABEL
                _context.Update(Transfer_Request);
                // The answered request was loaded through Include and is tracked, so its flag is
                // written by this same save.
                _context.SaveChanges();
                // TempData survives the redirect, so the Transfers page can show the outcome on
                // either path.
                TempData["message"] = "Transfer completed sucessfully.";
                return Redirect("/Transfers/index");
            }
            catch(Exception Ex)
            {
                TempData["error"] = Ex.Message;
                return Redirect("/Transfers/Index");
            }
            
        }

        // GET: MutualTransferRequests/Details/5
        public async Task<IActionResult> Details(int? id)
        {
            // A missing route id gives 404 before any query runs.
            if (id == null)
            {
                return NotFound();
            }

            // Loads City and Responce for the details view and returns 404 when no row has this
            // id.
            var mutualTransferRequest = await _context.MutualTransferRequests
               .Include(m => m.City)
               .Include(m => m.Responce)
               .FirstOrDefaultAsync(m => m.ID == id);
            if (mutualTransferRequest == null)
            {
                return NotFound();
            }

            return View(mutualTransferRequest);
        }

        // GET: MutualTransferRequests/Create
        public IActionResult Create()
        {

            // A placeholder country with ID 0 is added in memory only. Ordering by ID below puts
            // it ahead of any stored country with a positive ID.
            var Countries =  _context.Countries.ToList();
            Country country = new Country();
            country.ID = 0;
            country.Title = "Select Country";
            Countries.Add(country);

            ViewData["DepartmentId"] = new SelectList(_context.Departments, "ID", "Title");
            ViewData["DesignationId"] = new SelectList(_context.Designations, "ID", "Title");
            ViewData["CountryId"] = new SelectList(Countries.OrderBy(x=>x.ID).ToList(), "ID", "Title");
            ViewData["CityId"] = new SelectList(_context.Cities, "ID", "Title");
            // Offers every existing request, labelled by Title, as a possible request to answer.
            ViewData["ResponceId"] = new SelectList(_context.MutualTransferRequests, "ID", "Title");
            return View();
        }

        // POST: MutualTransferRequests/Create
        // To protect from overposting attacks, enable the specific properties you want to bind to.
        // For more details, see http://go.microsoft.com/fwlink/?LinkId=317598.
        [HttpPost]
        [ValidateAntiForgeryToken]
        public async Task<IActionResult> Create( MutualTransferRequest mutualTransferRequest)
        {

            var UserName = HttpContext?.User.Claims.FirstOrDefault(c => c.Type == ClaimTypes.Name)!.Value;
            UserService service = new UserService(_context);
            User CurrentUser = service.GetUserByEmail(UserName!);
            Employee employee = service.GetEmployeeByUser(CurrentUser);
            // The owner and date are always set on the server, which overrides whatever was posted
            // for them. When validation fails, the lists are rebuilt with the posted selections
            // kept.
            if (ModelState.IsValid)
            {
                mutualTransferRequest.EmployeeId = employee.ID;
                mutualTransferRequest.Date = DateTime.Now;
                _context.Add(mutualTransferRequest);
                await _context.SaveChangesAsync();
                return RedirectToAction(nameof(Index));
            }
            ViewData["DepartmentId"] = new SelectList(_context.Departments, "ID", "Title", mutualTransferRequest.DepartmentId);
            ViewData["DesignationId"] = new SelectList(_context.Designations, "ID", "Title", mutualTransferRequest.DesignationId);
            ViewData["CityId"] = new SelectList(_context.Cities, "ID", "Title", mutualTransferRequest.CityId);
            ViewData["ResponceId"] = new SelectList(_context.MutualTransferRequests, "ID", "Title", mutualTransferRequest.ResponceId);
            return View(mutualTransferRequest);
        }

        // GET: MutualTransferRequests/Edit/5
        public async Task<IActionResult> Edit(int? id)
        {
            if (id == null)
            {
                return NotFound();
            }

            var UserName = HttpContext?.User.Claims.FirstOrDefault(c => c.Type == ClaimTypes.Name)!.Value;

            UserService service = new UserService(_context);
            User CurrentUser = service.GetUserByEmail(UserName!);
            Employee employee = service.GetEmployeeByUser(CurrentUser);




            // FindAsync looks for an already tracked entity before querying, and a missing row
            // gives 404.
            var mutualTransferRequest = await _context.MutualTransferRequests.FindAsync(id);
            {
                if (mutualTransferRequest == null)
                {
                    return NotFound();
                }
            }

            var Countries = _context.Countries.ToList();
            Country country = new Country();
            country.ID = 0;
            country.Title = "Select Country";
            Countries.Add(country);


            // The province and then the country are derived from the request's city. For example,
            // city 7 in province 3 of country 1 yields the provinces of country 1 and the cities
            // of province 3. A missing row gives the default value, which matches no parent.
            var provinceId = _context.Cities
                    .Where(x => x.ID == mutualTransferRequest.CityId)
                    .Select(x => x.ProvinceId)
                    .FirstOrDefault();

            var countryId = _context.Provinces
                        .Where(x => x.ID == provinceId)
                        .Select(x => x.CountryId)
                        .FirstOrDefault();



            ViewData["DepartmentId"] = new SelectList(_context.Departments, "ID", "Title", mutualTransferRequest.DepartmentId);
            ViewData["DesignationId"] = new SelectList(_context.Designations, "ID", "Title", mutualTransferRequest.DesignationId);
            // The countries list has no selected value. The view receives countryId and provinceId
            // separately through ViewData to preselect them.
            ViewData["CountriesList"] = new SelectList(Countries.OrderBy(x => x.ID).ToList(), "ID", "Title");
            ViewData["ProvincesList"] = new SelectList(_context.Provinces.Where(x => x.CountryId == countryId).OrderBy(x => x.ID).ToList(), "ID", "Title");
            ViewData["CityId"] = new SelectList(_context.Cities.Where(x => x.ProvinceId == provinceId), "ID", "Title", mutualTransferRequest.CityId);

            ViewData["provinceId"] = provinceId;
            ViewData["countryId"] = countryId;
            return View(mutualTransferRequest);
        }

        // POST: MutualTransferRequests/Edit/5
        // To protect from overposting attacks, enable the specific properties you want to bind to.
        // For more details, see http://go.microsoft.com/fwlink/?LinkId=317598.
        [HttpPost]
        [ValidateAntiForgeryToken]
        public async Task<IActionResult> Edit(int id, MutualTransferRequest mutualTransferRequest)
        {
            var UserName = HttpContext?.User.Claims.FirstOrDefault(c => c.Type == ClaimTypes.Name)!.Value;
            UserService service = new UserService(_context);
            User CurrentUser = service.GetUserByEmail(UserName!);
            Employee employee = service.GetEmployeeByUser(CurrentUser);
            // Returns 404 unless the id exists and belongs to the current employee. AsNoTracking
            // keeps this copy untracked, so attaching the posted instance with the same key in
            // Update does not conflict with it.
            var stored = await _context.MutualTransferRequests.AsNoTracking().FirstOrDefaultAsync(x => x.ID == id && x.EmployeeId == employee.ID);
            if (id != mutualTransferRequest.ID || stored == null)
            {
                return NotFound();
            }
            // The owner, date, answer and acceptance stay as stored.
            mutualTransferRequest.EmployeeId = stored.EmployeeId;
            mutualTransferRequest.Date = stored.Date;
            mutualTransferRequest.ResponceId = stored.ResponceId;
            mutualTransferRequest.IsAccepted = stored.IsAccepted;

            if (ModelState.IsValid)
            {
                try
                {
                    // Update marks every property modified, so all columns are written from the
                    // posted values except the four restored above.
                    _context.Update(mutualTransferRequest);
                    await _context.SaveChangesAsync();
                }
                catch (DbUpdateConcurrencyException)
                {
                    // A concurrency failure becomes 404 if the row has since been deleted;
                    // otherwise the exception is rethrown.
                    if (!MutualTransferRequestExists(mutualTransferRequest.ID))
                    {
                        return NotFound();
                    }
                    else
                    {
                        throw;
                    }
                }
                return RedirectToAction(nameof(Index));
            }
            ViewData["DepartmentId"] = new SelectList(_context.Departments, "ID", "Title", mutualTransferRequest.DepartmentId);
            ViewData["DesignationId"] = new SelectList(_context.Designations, "ID", "Title", mutualTransferRequest.DesignationId);
            ViewData["CityId"] = new SelectList(_context.Cities, "ID", "Title", mutualTransferRequest.CityId);
            // Unlike Create, this list labels the requests by their ID rather than their Title.
            ViewData["ResponceId"] = new SelectList(_context.MutualTransferRequests, "ID", "ID", mutualTransferRequest.ResponceId);
            return View(mutualTransferRequest);
        }

        // GET: MutualTransferRequests/Delete/5
        public async Task<IActionResult> Delete(int? id)
        {
            if (id == null)
            {
                return NotFound();
            }

            // Loads City and Responce for the confirmation view and returns 404 when no row has
            // this id.
            var mutualTransferRequest = await _context.MutualTransferRequests
                .Include(m => m.City)
                .Include(m => m.Responce)
                .FirstOrDefaultAsync(m => m.ID == id);
            if (mutualTransferRequest == null)
            {
                return NotFound();
            }

            return View(mutualTransferRequest);
        }

        // POST: MutualTransferRequests/Delete/5
        [HttpPost, ActionName("Delete")]
        [ValidateAntiForgeryToken]
        public async Task<IActionResult> DeleteConfirmed(int id)
        {
            var UserName = HttpContext?.User.Claims.FirstOrDefault(c => c.Type == ClaimTypes.Name)!.Value;
            UserService service = new UserService(_context);
            User CurrentUser = service.GetUserByEmail(UserName!);
            Employee employee = service.GetEmployeeByUser(CurrentUser);
            // Only a request owned by the current employee is removed; any other id gives 404.
            var mutualTransferRequest = await _context.MutualTransferRequests.FirstOrDefaultAsync(x => x.ID == id && x.EmployeeId == employee.ID);
            if (mutualTransferRequest == null)
            {
                return NotFound();
            }
            _context.MutualTransferRequests.Remove(mutualTransferRequest);
            await _context.SaveChangesAsync();
            return RedirectToAction(nameof(Index));
        }

        /// <summary>
        /// Used only by the concurrency handler in Edit to tell a deleted row from a conflicting
        /// change.
        /// </summary>
        private bool MutualTransferRequestExists(int id)
        {
            return _context.MutualTransferRequests.Any(e => e.ID == id);
        }
    }

}
