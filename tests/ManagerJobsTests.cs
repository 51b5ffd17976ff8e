/*
 * Exercises the manager user and customer services as a signed-in manager. SignIn saves a fresh
 * manager row through the repository and logs it in. As stamps a request with that manager's id,
 * ticket, manager login type and language, and hands the same object back so calls can be written
 * inline. Ok fails the test on any error response and otherwise returns the response. Unique
 * supplies random suffixes, so names, addresses and database names from repeated runs do not
 * collide.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Transactions;
using TELLERA.Repository.Attributes;
using TELLERA.Repository.Classes;
using Tellera.Manager.Service.Base;
using Tellera.Manager.Service.Messages.Request;
using Tellera.Manager.Service.Messages.Response;
using Tellera.Manager.Service.Models.Designer;
using Tellera.Manager.Service.Services;
using Xunit;
using static Tellera.Manager.Service.Tests.TestEnvironment;

namespace Tellera.Manager.Service.Tests
{
    /// <summary>
    /// The manager application's jobs. Each test signs in a manager of its own (made through the
    /// data layer), so no other test's sign-in replaces its ticket.
    /// </summary>
    public class ManagerJobsTests
    {
        /// <summary>
        /// The main connection string, read on each use.
        /// </summary>
        private static string Main => ConfigurationManager.AppSettings["connection"];
        private readonly ManagerUserService users = new ManagerUserService();
        private readonly CustomerService customers = new CustomerService();

        /// <summary>
        /// Ten hex characters taken from a dash-free Guid.
        /// </summary>
        private static string Unique() => Guid.NewGuid().ToString("N").Substring(0, 10);


        private Tuple<int, string> SignIn()
        {
            TestEnvironment.Start();
            // The first GetUserID makes "admin" when the table is empty; let it do so before this row.
            users.GetUserID(new ManagerUserRequest { UserName = "admin", lang = "en-US" });
            // Saves the manager row with an active account and a random name, and keeps the id the
            // save returns.
            var id = new Repository<OctopusManagerUsers>(Main).Save(new OctopusManagerUsers
                { UserName = "m" + Unique(), UserFullName = "Manager", UserPassword = "pw", UserActive = true }, true).ResultInt;
            // Logs in by user id; the returned ticket is paired with that id for As.
            var login = users.Login(new ManagerUserRequest { UserId = id, Type = 1, lang = "en-US" });
            Assert.False(login.HasError, Errors(login));
            return Tuple.Create(id, login.AuthTicket);
        }

        /// <summary>
        /// Overwrites the caller's identity fields on the request itself, so a request built for
        /// one manager can be restamped for another.
        /// </summary>
        private static T As<T>(T request, Tuple<int, string> manager) where T : BaseRequest
        {
            request.UserId = manager.Item1;
            request.AuthTicket = manager.Item2;
            request.LoginType = LoginType.Manager;
            request.lang = "en-US";
            return request;
        }

        private static T Ok<T>(T response) where T : BaseResponse
        {
            Assert.False(response.HasError, Errors(response));
            return response;
        }

        [Fact]
        public void SignInTicketAndLogOff()
        {
            var me = SignIn();
            // A ticket lookup alone, without a user id, resolves to the manager who signed in.
            Assert.Equal(me.Item1, Ok(users.GetUserIDTicket(new ManagerUserRequest { AuthTicket = me.Item2, lang = "en-US" })).Users.UserID);

            Ok(users.LogOff(As(new ManagerUserRequest(), me)));
            // After LogOff, the same ticket resolves to UserID 0, and a ticketed call is refused
            // with the service's unauthorized text.
            Assert.Equal(0, users.GetUserIDTicket(new ManagerUserRequest { AuthTicket = me.Item2, lang = "en-US" }).Users.UserID);
            Assert.Contains("Yetkisiz", Errors(users.GetUsers(As(new ManagerUserRequest(), me))));
        }

        [Fact]
        public void ManagerUsers()
        {
            var me = SignIn();
            var id = Ok(users.SaveUsers(As(new ManagerUserRequest { Users = new OctopusManagerUsers { UserName = "u" + Unique(), UserFullName = "First" } }, me))).Id;
            Assert.Contains(Ok(users.GetUsers(As(new ManagerUserRequest(), me))).UserList, u => u.UserID == id);

            var user = Ok(users.GetUserID(As(new ManagerUserRequest { Id = id }, me))).Users;
            user.UserFullName = "Second";
            Assert.Equal(id, Ok(users.SaveUsers(As(new ManagerUserRequest { Users = user }, me))).Id);
            Assert.Equal("Second", users.GetUserID(As(new ManagerUserRequest { Id = id }, me)).Users.UserFullName);
            // Type 1 moves forward from id - 1, and the next user found is the one just saved.
            Assert.Equal(id, Ok(users.PreviousNextUser(new ManagerUserRequest { UserId = id - 1, Type = 1, lang = "en-US" })).Id);

            Assert.Equal(1, Ok(users.DeleteUsers(As(new ManagerUserRequest { Id = id }, me))).Id);
            // A deleted user reads back with UserID 0.
            Assert.Equal(0, users.GetUserID(As(new ManagerUserRequest { Id = id }, me)).Users.UserID);
        }

        [Fact]
        public void CustomerWithItsDatabase()
        {
            var me = SignIn();
            // A random upper-case suffix after "H5" names the customer's connect url, its SQL user
            // and its database file "TELLERA_OCTOPOD_" plus the url.
            var url = "H5" + Unique().ToUpperInvariant();
            var customer = new OctopusCustomers
            {
                CustomerName = "Customer " + url, CustomerConnectUrl = url, CustomerSqlUserName = "u" + url, CustomerSqlUserPsw = "pw",
                CustomerAuthoritySet = new OctopusCustomerAuthority()
            };
            // Gathers the distinct names of every TableProperty with IsDbCreate on types in the
            // designer models namespace; these are the tables a new customer database must
            // contain.
            var tables = typeof(OctopusCustomers).Assembly.GetTypes()
                .Where(t => (t.Namespace ?? "").Contains("Tellera.Manager.Service.Models.Designer"))
                .SelectMany(t => t.GetCustomAttributes(typeof(TableProperty), true).Cast<TableProperty>())
                .Where(a => a.IsDbCreate).Select(a => a.Name).Distinct().ToList();
            Assert.NotEmpty(tables);
            int id;
            // Mono's WCF listener leaves an uncompleted transaction on the request thread.
            using (new TransactionScope())
            {
                id = Ok(customers.SaveCustomers(As(new CustomerRequest { Customer = customer }, me))).Id;
                // Every table the models create is in the customer's new database file.
                var inFile = FromFile("TELLERA_OCTOPOD_" + url, "select name from sqlite_master where type = 'table'").Cast<string>();
                // Table names are compared without regard to case.
                Assert.All(tables, t => Assert.Contains(t, inFile, StringComparer.OrdinalIgnoreCase));
            }

            Assert.Contains(Ok(customers.GetCustomers(As(new CustomerRequest(), me))).CustomerList, c => c.CustomerID == id && c.CustomerAuthoritySet != null);
            var saved = Ok(customers.GetCustomerID(As(new CustomerRequest { CustomerID = id }, me))).Customers;
            Assert.Equal(url, saved.CustomerConnectUrl);
            saved.CustomerTitle = "Title";
            Assert.Equal(id, Ok(customers.SaveCustomers(As(new CustomerRequest { Customer = saved }, me))).Id);

            var next = Ok(customers.PreviousNextCustomer(As(new CustomerRequest { Id = id - 1, Type = 1 }, me))).Item;
            // Item is an object, so its type is checked to be int before the value is compared.
            Assert.Equal(id, Assert.IsType<int>(next));
            Assert.Equal(1, Ok(customers.DeleteCustomers(As(new CustomerRequest { Id = id }, me))).Item);
        }

        [Fact]
        public void Assistants()
        {
            var me = SignIn();
            var id = Ok(customers.SaveAssistant(As(new CustomerRequest { Assistant = new OctopodAssistant { AssistantName = "First" } }, me))).Id;
            Assert.Contains(Ok(customers.GetAssistants(As(new CustomerRequest(), me))).AssistantsList, a => a.AssistantID == id);

            var assistant = Ok(customers.GetAssistantID(As(new CustomerRequest { CustomerID = id }, me))).Assistant;
            assistant.AssistantName = "Second";
            Assert.Equal(id, Ok(customers.SaveAssistant(As(new CustomerRequest { Assistant = assistant }, me))).Id);
            Assert.Equal("Second", customers.GetAssistantID(As(new CustomerRequest { CustomerID = id }, me)).Assistant.AssistantName);
            Assert.Equal(id, Ok(customers.PreviousNextAssistant(As(new CustomerRequest { Id = id - 1, Type = 1 }, me))).Item);

            Assert.Equal(1, Ok(customers.DeleteAssistant(As(new CustomerRequest { Id = id }, me))).Id);
        }

        [Fact]
        public void LicenceFiguresCountOnlyTheCustomersOwnRows()
        {
            var me = SignIn();
            // A random external address that GetClientParams uses below to find this customer.
            var ip = "10.5." + Unique();
            var name = "Licensed " + Unique();
            var id = Ok(customers.SaveCustomers(As(new CustomerRequest { Customer = new OctopusCustomers
                { CustomerName = name, CustomerExternalIP = ip, CustomerAuthoritySet = new OctopusCustomerAuthority() } }, me))).Id;
            Func<Func<ManagerUserRequest, ManagerUserResponse>, int> figure = job => Ok(job(As(new ManagerUserRequest { CustomerID = id }, me))).Id;
            // Before any licence or lease rows exist, the figures are 0.
            Assert.Equal(0, figure(users.GetCustomerManagerLease));
            Assert.Equal(0, figure(users.GetCustomerUserCount));

            var data = new Repository<OctopusManagerUsers>(Main);
            // Two licence rows and two lease rows for this customer: projects 2 and 4, forms 5 and
            // 9, users 3 and 1, test database false and true, lease ends 10 and 3 days ahead.
            foreach (var row in new[] { new object[] { 2, 5, 3, false, 10 }, new object[] { 4, 9, 1, true, 3 } })
            {
                // One parameter set serves both inserts; each statement uses only the names it
                // mentions.
                var values = new Dictionary<string, object> { { "@F", id }, { "@P", row[0] }, { "@Fo", row[1] }, { "@K", row[2] }, { "@T", row[3] }, { "@D", DateTime.Now.AddDays((int)row[4]) } };
                Assert.Equal(1, data.Update("insert into MANAGER_LICENSES (Firma, ProjeSayisi, FormSayisi, KullaniciSayisi, TestDb) values (@F, @P, @Fo, @K, @T)", true, values).ResultInt);
                Assert.Equal(1, data.Update("insert into MANAGER_LEASE (Firma, BitisZamani) values (@F, @D)", true, values).ResultInt);
            }

            // Expected figures from the two rows: lease 10 (the larger end of 10 and 3 days),
            // projects 2 + 4 = 6, test database 1, forms 9 (the larger of 5 and 9), users 3 + 1 =
            // 4.
            Assert.Equal(10, figure(users.GetCustomerManagerLease));
            Assert.Equal(6, figure(users.GetCustomerProjectCount));
            Assert.Equal(1, figure(users.GetCustomerTestDb));
            Assert.Equal(9, figure(users.GetCustomerFormCount));
            Assert.Equal(4, figure(users.GetCustomerUserCount));

            // The client application is found by its external address when it names no customer.
            var detail = Ok(users.GetClientParams(new ManagerUserRequest { ManagerClient = "0", IpAdress = ip, lang = "en-US" })).OctopusParams.Detail;
            // GetClientParams returns the same figures, with the customer name in MacAdress.
            Assert.Equal(new object[] { id, name, 4, 6, 9, true },
                new object[] { detail.CustomerID, detail.MacAdress, detail.UserCount, detail.ProjectCount, detail.FormCount, detail.TestDb });
        }

        [Fact]
        public void ChatsBetweenManagers()
        {
            var a = SignIn();
            var b = SignIn();
            // Manager a sends b a message with a three-byte attachment; Type 2 goes with the file.
            Ok(users.SaveChat(As(new ManagerUserRequest { Id = b.Item1, Name = "file", Type = 2, chatfilelist = new byte[] { 1, 2, 3 } }, a)));
            Ok(users.SaveChat(As(new ManagerUserRequest { Id = a.Item1, Name = "no file" }, b)));
            // Picks the state row for direct messages (GroupID 0) from another manager, as seen by
            // the signed-in one.
            Func<Tuple<int, string>, int, OctopodChatUserState> state = (me, of) =>
                Ok(users.GetChatState(As(new ManagerUserRequest(), me))).OctopodManagerChatStates.Single(s => s.GroupID == 0 && s.UserID == of);
            // b's message is still unread by a.
            Assert.Equal(1, state(a, b.Item1).MessageCount);

            var list = Ok(users.GetChatList(As(new ManagerUserRequest { Id = b.Item1 }, a))).OctopodManagerChatList;
            Assert.Equal(new[] { "file", "no file" }, list.Select(c => c.Message).OrderBy(m => m));
            // Reading the conversation clears a's unread count.
            Assert.Equal(0, state(a, b.Item1).MessageCount);
            Func<string, byte[]> data = m => Ok(users.GetChatID(As(new ManagerUserRequest { Id = list.Single(c => c.Message == m).ChatID }, a))).OctopodManagerChatItem.MessageData;
            Assert.Equal(new byte[] { 1, 2, 3 }, data("file"));
            // The text-only message has no data.
            Assert.Null(data("no file"));

            Ok(users.ChangeChateState(As(new ManagerUserRequest { Type = 3 }, a)));
            // a sets its own chat state to 3, which b then sees on a's row.
            Assert.Equal(3, state(b, a.Item1).UserChatState);
        }

        [Fact]
        public void ChatGroups()
        {
            var me = SignIn();
            // Members are given as comma-separated user ids in dbname; saving with documentid set
            // updates that group instead of making a new one.
            var id = Ok(users.SaveChatGroup(As(new ManagerUserRequest { Name = "First", dbname = me.Item1 + ",1" }, me))).Id;
            Assert.Equal(id, Ok(users.SaveChatGroup(As(new ManagerUserRequest { Name = "Second", dbname = "1", documentid = id }, me))).Id);
            var group = Ok(users.GetChatGroupID(As(new ManagerUserRequest { Id = id }, me))).OctopodManagerChatGroup;
            Assert.Equal(new[] { "Second", "1" }, new[] { group.GroupName, group.UsersID });
            Assert.Contains(Ok(users.GetChatGroupList(As(new ManagerUserRequest(), me))).OctopodManagerChatGroupList, g => g.GroupID == id);

            Ok(users.SaveChat(As(new ManagerUserRequest { Name = "to all", documentid = id }, me)));
            Assert.Equal(1, users.GetChatState(As(new ManagerUserRequest(), me)).OctopodManagerChatStates.Single(s => s.GroupID == id).MessageCount);
            // Type carries the group id when the group's messages are listed.
            Assert.Equal("to all", Ok(users.GetChatList(As(new ManagerUserRequest { Type = id }, me))).OctopodManagerChatList.Single().Message);

            // A record's group is made once and found again by project, form type and record.
            var record = new ManagerUserRequest { Name = "Record", projectid = 900000 + me.Item1, Type = 2, Id = 7 };
            var recordGroup = Ok(users.SaveChatGroup(As(record, me))).Id;
            Assert.Equal(recordGroup, Ok(users.SaveChatGroup(As(record, me))).Id);
            Assert.Equal(recordGroup, Ok(users.GetChatGroupList(As(record, me))).OctopodManagerChatGroup.GroupID);
        }

        [Fact]
        public void RefusedAndCheckedCalls()
        {
            var me = SignIn();
            // No ticket: the call is refused and nothing is written.
            var name = "Refused " + Unique();
            // No ticket and no user id; the refusal must hold even though the customer data is
            // complete.
            var refused = customers.SaveCustomers(new CustomerRequest { lang = "en-US", LoginType = LoginType.Manager, Customer = new OctopusCustomers { CustomerName = name } });
            Assert.Contains("Yetkisiz", Errors(refused));
            Assert.DoesNotContain(customers.GetCustomers(As(new CustomerRequest(), me)).CustomerList, c => c.CustomerName == name);
            // A customer type other than 0 is checked all the same.
            Assert.Contains("Yetkisiz", Errors(users.GetUsers(new ManagerUserRequest { lang = "en-US", LoginType = LoginType.Manager, CustomerType = 1, AuthTicket = "wrong" })));

            // Saving a manager user that someone has since deleted.
            var gone = new OctopusManagerUsers { UserID = int.MaxValue, UserName = "gone" };
            // int.MaxValue stands for a user id with no row, and the save reports the service's
            // save-error text.
            Assert.Contains("Kayıt İşlemi Yapılırken Hata Oluştu.", Errors(users.SaveUsers(As(new ManagerUserRequest { Users = gone }, me))));

            // Signing in again while signed in asks first, and gives no ticket.
            var again = users.Login(new ManagerUserRequest { UserId = me.Item1, Type = 0, lang = "en-US" });
            Assert.Null(again.AuthTicket);
            // The repeated login returns no ticket and three UserOnline messages.
            Assert.Equal(3, again.MessageList.Count(m => m.Type == RestResponseMessageType.UserOnline));

            // Too many wrong passwords (Type 1) closes the account.
            var name2 = Ok(users.GetUserID(As(new ManagerUserRequest { Id = me.Item1 }, me))).Users.UserName;
            // One lookup by name with Type 1 is enough to leave the account inactive.
            Ok(users.GetUserID(new ManagerUserRequest { UserName = name2, Type = 1, lang = "en-US" }));
            Assert.False(users.GetUserID(new ManagerUserRequest { UserName = name2, lang = "en-US" }).Users.UserActive);
        }
    }
}
