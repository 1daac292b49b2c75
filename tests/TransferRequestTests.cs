/*
 * Walks mutual transfer requests through their life: posted, offered to other users, answered
 * once, accepted into transfers, shown, edited and deleted. Users sign up with different company
 * ids because the seeded companies decide the bank names and places the pages show. Both tests
 * share the fixture's database, so descriptions must be unique; PostRequest finds each new request
 * by its description.
 */
using System.Net;

namespace Mutual_Transfer_Project.Tests
{
    public class TransferRequestTests : IClassFixture<AppFactory>
    {
        private readonly AppFactory _app;

        public TransferRequestTests(AppFactory app)
        {
            _app = app;
        }

        /// <summary>
        /// Posts department and designation 2. A valid form redirects to the list, and the new id
        /// is then read back from the database.
        /// </summary>
        private async Task<int> PostRequest(HttpClient client, string description, int cityId = 3)
        {
            var response = await client.PostForm("/MutualTransferRequests/Create", ("CityId", cityId.ToString()), ("DepartmentId", "2"), ("DesignationId", "2"), ("Description", description));
            Assert.Equal("/MutualTransferRequests", response.Headers.Location?.OriginalString);
            return _app.Query(db => db.MutualTransferRequests.Single(r => r.Description == description).ID);
        }

        [Fact]
        public async Task A_request_is_offered_to_others_answered_once_and_accepted_into_a_transfer()
        {
            var owner = await _app.SignUp("gus", companyId: 1);
            var other = await _app.SignUp("hal", companyId: 3);
            var third = await _app.SignUp("mo", companyId: 2);
            int id = await PostRequest(owner, "gus wants Karachi");

            Assert.Contains("gus wants Karachi", await owner.GetAsync("/MutualTransferRequests").Body());
            // The owner's home page lists only other users' requests, while hal's home page offers
            // an accept link for gus's request.
            Assert.DoesNotContain("gus wants Karachi", await owner.GetAsync("/Home/Index").Body());
            Assert.Contains($"/Home/AcceptRequest/{id}", await other.GetAsync("/Home/Index").Body());

            // Accepting stores an answer whose ResponceId is the original id. A second try through
            // Transfer is refused with a message, so one answer exists and the Single below finds
            // it.
            await other.GetAsync($"/Home/AcceptRequest/{id}");
            Assert.Contains("Your request has been submitted sucessfully.", await other.GetAsync("/Home/Index").Body());
            await other.GetAsync($"/Home/Transfer/{id}");
            Assert.Contains("You have already requested for this transfer.", await other.GetAsync("/Home/Index").Body());
            var answer = _app.Query(db => db.MutualTransferRequests.Single(r => r.ResponceId == id));
            Assert.Equal(3, answer.CityId);

            string answers = await owner.GetAsync($"/MutualTransferRequests/Responce/{id}").Body();
            Assert.Contains("hal", answers);
            Assert.Contains("Sindh Bank Karachi", answers);
            // Answers are listed only to the request's owner. mo sees none, and mo's post to
            // AcceptTransfer creates no transfer.
            Assert.DoesNotContain("hal", await third.GetAsync($"/MutualTransferRequests/Responce/{id}").Body());
            await third.PostFrom("/MutualTransferRequests/Create", $"/MutualTransferRequests/AcceptTransfer/{answer.ID}");
            Assert.False(_app.Query(db => db.Transfers.Any()));
            // AcceptTransfer refuses GET with 405. The owner's post, carrying the token from the
            // answers page, redirects to the transfers list.
            Assert.Equal(HttpStatusCode.MethodNotAllowed, (await owner.GetAsync($"/MutualTransferRequests/AcceptTransfer/{answer.ID}")).StatusCode);
            var accepted = await owner.PostFrom($"/MutualTransferRequests/Responce/{id}", $"/MutualTransferRequests/AcceptTransfer/{answer.ID}");
            Assert.Equal("/Transfers/index", accepted.Headers.Location?.OriginalString);

            string transfers = await owner.GetAsync("/Transfers/Index").Body();
            Assert.Contains("Transfer completed sucessfully.", transfers);
            // Each side of the transfer shows the employee with the company, city, province and
            // country taken from their company id, and both parties see the transfer.
            Assert.Contains("gus from Punjab Bank Lahore, Lahore, Punjab, Pakistan", transfers);
            Assert.Contains("hal from Sindh Bank Karachi, Karachi, Sindh, Pakistan", transfers);
            Assert.Contains("gus from Punjab Bank Lahore", await other.GetAsync("/Transfers/Index").Body());
            // Accepting marks the answer as accepted, and the original request is no longer
            // offered on others' home pages.
            Assert.True(_app.Query(db => db.MutualTransferRequests.Single(r => r.ID == answer.ID).IsAccepted));
            Assert.DoesNotContain("gus wants Karachi", await third.GetAsync("/Home/Index").Body());
        }

        [Fact]
        public async Task A_request_is_shown_edited_and_deleted_by_its_owner()
        {
            var owner = await _app.SignUp("ivy");
            var other = await _app.SignUp("jay");
            int id = await PostRequest(owner, "ivy wants Multan", cityId: 2);
            var posted = _app.Query(db => db.MutualTransferRequests.Single(r => r.ID == id));

            Assert.Contains("ivy wants Multan", await owner.GetAsync($"/MutualTransferRequests/Details/{id}").Body());
            // An id that does not exist gives 404.
            Assert.Equal(HttpStatusCode.NotFound, (await owner.GetAsync("/MutualTransferRequests/Details/999")).StatusCode);

            // With an empty CityId the form is shown again instead of being saved, and the page is
            // expected to still list designation names.
            Assert.Contains("Officer", await owner.PostForm("/MutualTransferRequests/Create", ("CityId", ""), ("DepartmentId", "1"), ("DesignationId", "1")).Body());
            Assert.Contains("Officer", await owner.PostForm($"/MutualTransferRequests/Edit/{id}", ("CityId", ""), ("DepartmentId", "1"), ("DesignationId", "1")).Body());
            // Another user gets 404 both when editing and when deleting a request they do not own.
            Assert.Equal(HttpStatusCode.NotFound, (await other.PostFrom("/MutualTransferRequests/Create", $"/MutualTransferRequests/Edit/{id}", ("ID", id.ToString()), ("CityId", "3"), ("DepartmentId", "1"), ("DesignationId", "1"))).StatusCode);
            Assert.Equal(HttpStatusCode.NotFound, (await other.PostFrom("/MutualTransferRequests/Create", $"/MutualTransferRequests/Delete/{id}")).StatusCode);
            await owner.PostForm($"/MutualTransferRequests/Edit/{id}", ("CityId", "1"), ("DepartmentId", "1"), ("DesignationId", "1"), ("Description", "ivy wants Lahore"));
            var edited = _app.Query(db => db.MutualTransferRequests.Single(r => r.ID == id));
            // Editing changes the description and the city but keeps the owner and the creation
            // date.
            Assert.Equal(("ivy wants Lahore", 1, posted.EmployeeId, posted.Date), (edited.Description, edited.CityId, edited.EmployeeId, edited.Date));

            // The hidden fields come from the delete page itself, and the post removes the row.
            await owner.PostForm($"/MutualTransferRequests/Delete/{id}");
            Assert.False(_app.Query(db => db.MutualTransferRequests.Any(r => r.ID == id)));
        }
    }
}
