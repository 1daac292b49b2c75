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

        [Fact]
        public async Task Messages_reach_only_the_conversation_they_belong_to()
        {
            var jon = await _app.SignUp("jon");
            var kim = await _app.SignUp("kim");
            await _app.SignUp("lou");

            Assert.Contains($"/Messages?reciverid={EmployeeId("kim")}&name=kim", await jon.GetAsync("/Messages").Body());
            Assert.Equal("\"OK\"", await jon.GetStringAsync($"/Messages/SendMessage?recieverId={EmployeeId("kim")}&text=first+note"));
            await kim.GetAsync($"/Messages/SendMessage?recieverId={EmployeeId("jon")}&text=second+note");
            await jon.GetAsync($"/Messages/SendMessage?recieverId={EmployeeId("kim")}&text=third+note");

            string conversation = await kim.GetAsync($"/Messages/Conversations?employeeId={EmployeeId("jon")}").Body();
            Assert.Contains("first note", conversation);
            Assert.True(conversation.IndexOf("first note") < conversation.IndexOf("second note"));
            Assert.True(conversation.IndexOf("second note") < conversation.IndexOf("third note"));
            Assert.Equal(1, conversation.Split("class=\"mine\"").Length - 1);
            string withLou = await jon.GetAsync($"/Messages/Conversations?employeeId={EmployeeId("lou")}").Body();
            Assert.DoesNotContain("note", withLou);
        }
    }
}
