/*
 * Checks that messages posted between signed-up employees appear in their own conversation, in
 * sending order, and nowhere else. Employee ids are read from the shared database by name, so
 * names must be unique within the fixture.
 */
using System.Net;

namespace Mutual_Transfer_Project.Tests
{
    public class MessagesTests : IClassFixture<AppFactory>
    {
        private readonly AppFactory _app;

        public MessagesTests(AppFactory app)
        {
            _app = app;
        }

        private int EmployeeId(string name) => _app.Query(db => db.Employees.Single(e => e.Name == name).ID);

        /// <summary>
        /// Hidden fields come from the receiver's conversation page, while the receiver and the
        /// text travel in the query string. The text must already be URL-encoded, so + stands for a
        /// space.
        /// </summary>
        private Task<string> Send(HttpClient client, string to, string text) =>
            client.PostFrom($"/Messages?reciverid={EmployeeId(to)}&name={to}", $"/Messages/SendMessage?recieverId={EmployeeId(to)}&text={text}").Body();

        [Fact]
        public async Task Messages_reach_only_the_conversation_they_belong_to()
        {
            var jon = await _app.SignUp("jon");
            var kim = await _app.SignUp("kim");
            await _app.SignUp("lou");

            Assert.Contains($"/Messages?reciverid={EmployeeId("kim")}&name=kim", await jon.GetAsync("/Messages").Body());
            // A GET to SendMessage gets 405, so only posts send messages.
            Assert.Equal(HttpStatusCode.MethodNotAllowed, (await jon.GetAsync($"/Messages/SendMessage?recieverId={EmployeeId("kim")}&text=got")).StatusCode);
            // A successful send returns the JSON string OK.
            Assert.Equal("\"OK\"", await Send(jon, "kim", "first+note"));
            await Send(kim, "jon", "second+note");
            await Send(jon, "kim", "third+note");

            string conversation = await kim.GetAsync($"/Messages/Conversations?employeeId={EmployeeId("jon")}").Body();
            Assert.Contains("first note", conversation);
            Assert.True(conversation.IndexOf("first note") < conversation.IndexOf("second note"));
            Assert.True(conversation.IndexOf("second note") < conversation.IndexOf("third note"));
            // Of the three messages in kim's view, only the one kim sent carries the mine class.
            Assert.Equal(1, conversation.Split("class=\"mine\"").Length - 1);
            string withLou = await jon.GetAsync($"/Messages/Conversations?employeeId={EmployeeId("lou")}").Body();
            // jon and lou have exchanged nothing, so no note text appears in their conversation.
            Assert.DoesNotContain("note", withLou);
        }
    }
}
