/*
 * Exercises the client administration service against a customer database of its own, set up once
 * per test run. The constructor registers a customer row in the main database, fetches that
 * customer's admin user through the service and signs it in. It keeps the customer id, admin id
 * and ticket in static fields that every test instance shares. Tests build requests with Req,
 * which stamps those values on each one, and check outcomes through service responses or by
 * reading the customer database directly through Repo or FromFile. Each test makes its own users
 * and records under distinct names, so all tests can share the one database.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using TELLERA.Repository.Classes;
using Tellera.Manager.Service.Base;
using Tellera.Manager.Service.Messages.Request;
using Tellera.Manager.Service.Models.Designer;
using Tellera.Manager.Service.ModelService;
using Tellera.Manager.Service.Services;
using Xunit;
using static Tellera.Manager.Service.Tests.TestEnvironment;

namespace Tellera.Manager.Service.Tests
{
    /// <summary>The client application's administration jobs (UserService), on a customer database of their own.</summary>
    public class ClientAdminJobsTests
    {
        /// <summary>
        /// Url is saved as the customer's connect URL and sent as CustomerUrl on every request. Db
        /// is the customer database name the tests expect, a fixed prefix plus Url; the test-copy
        /// check expects Db followed by "_TEST".
        /// </summary>
        private const string Url = "H7CLIENTADMIN", Db = "TELLERA_OCTOPOD_" + Url;
        /// <summary>
        /// xUnit builds a new instance for every test, so the setup results live in static fields,
        /// and gate keeps the one-time setup from running twice.
        /// </summary>
        private static readonly object gate = new object();
        private static int customerId, adminId;
        private static string ticket;
        private readonly UserService service = new UserService();

        public ClientAdminJobsTests()
        {
            TestEnvironment.Start();
            lock (gate)
            {
                // A positive customerId means setup already ran, so later constructions return
                // here and reuse the shared values.
                if (customerId > 0) return;
                // The customer row goes into the main database, whose connection string comes from
                // the "connection" app setting. Its ResultInt is the new customer id that every
                // request then carries.
                customerId = new Repository<OctopusCustomers>(System.Configuration.ConfigurationManager.AppSettings["connection"])
                    .Save(new OctopusCustomers { CustomerName = "h7", CustomerType = 2, CustomerConnectType = 0, CustomerConnectUrl = Url, CustomerAuthority = new byte[0] }, true).ResultInt;
                // The admin is fetched by name for the new customer. The first test later reads
                // the same admin row by name from the customer database, so after this call that
                // database holds its admin.
                var admin = service.GetUserID(new UserRequest { CustomerID = customerId, Name = "admin", lang = "en-US" });
                Ok(admin);
                adminId = admin.Users.UserID;
                // ticket is still null while this request is built, so the login goes out without
                // one. The ticket it returns then signs every request made by Req.
                ticket = service.Login(Req(null, adminId, 1)).AuthTicket;
            }
        }

        /// <summary>A request as the client sends it for its customer, signed by the admin's ticket.</summary>
        private static UserRequest Req(Action<UserRequest> set = null, int userId = 0, int type = 0)
        {
            // A zero userId falls back to the admin, so Req(null, 0, 2) acts as the admin with
            // Type 2, while Req(null, id) acts as a created user under the admin's ticket.
            var r = new UserRequest { CustomerID = customerId, CustomerUrl = Url, UserId = userId == 0 ? adminId : userId, AuthTicket = ticket, Type = type, lang = "en-US" };
            // set runs after the defaults, so it can override any of them, as the refused call
            // does by clearing AuthTicket.
            if (set != null) set(r);
            return r;
        }

        private static Repository<T> Repo<T>() where T : class, new()
        {
            // The connection string is resolved from a request for this customer, so reads go
            // straight to the customer database and skip the service. The test-copy test asks the
            // same helper with TestDb set.
            return new Repository<T>(Tools.GetConnectionString(Req(), false));
        }

        private static void Ok(BaseResponse r)
        {
            Assert.False(r.HasError, Errors(r));
        }

        private static bool Says(BaseResponse r, string message)
        {
            // True when any message in the response equals the text exactly, whatever else the
            // list holds.
            return r.MessageList.Any(m => m.Message == message);
        }

        private int NewUser(string name, bool online)
        {
            // The menu and image strings are filled in because a save without them returns an
            // error, as the failed-save test shows. The response Id is the new user's id.
            var id = service.SaveUsers(Req(r => r.Users = new OctopusClientUsers { UserName = name, UserFullName = name, UserPassword = "pw", UserActive = true, UserMenuStr = "", UserImageBase64 = "" })).Id;
            Assert.True(id > 0);
            // A Type 1 login leaves the user signed in, which the active-user and licence checks
            // rely on.
            if (online) Assert.NotEmpty(service.Login(Req(null, id, 1)).AuthTicket);
            return id;
        }

        private static byte[] Serialize(object o)
        {
            // The tests store these bytes as a project's compressed data and as a licence record's
            // ParamData.
            var ms = new MemoryStream();
            new BinaryFormatter().Serialize(ms, o);
            return ms.ToArray();
        }

        [Fact]
        public void SignInCreatesTheCustomerDatabaseThenSignsInAndOff()
        {
            // The setup admin must already be in the customer database under the name "admin",
            // with the id the service returned.
            Assert.Equal(adminId, Repo<OctopusClientUsers>().GetById("", "UserName = 'admin'", 0, true, null).ResultT.UserID);
            var id = NewUser("h7signin", false);
            // The first Type 0 login hands back a ticket. The identical second one, while the user
            // is still signed in, answers with a message instead.
            Assert.NotEmpty(service.Login(Req(null, id)).AuthTicket);
            Assert.True(Says(service.Login(Req(null, id)), "The user looks at the moment the system."));
            // At least the admin and this user are signed in, hence at least 2.
            Assert.True(service.GetActiveUserCount(Req()).Id >= 2);
            Ok(service.LogOff(Req(null, id)));
            // Ordinal order fixes the expected sequence whatever order the log returns: "LogOff"
            // sorts before "Login" because 'O' (79) comes before 'i' (105).
            var activity = service.GetUserActivity(Req(r => r.Id = id)).ServicesLogs.Select(l => l.Methods).OrderBy(m => m, StringComparer.Ordinal);
            Assert.Equal(new[] { "UserService.LogOff", "UserService.Login" }, activity);
            // A mailed approval link signs in with EmailConfirmation and sends the ticket it gets; without it the call is refused.
            var mailed = service.Login(Req(r => r.LoginType = LoginType.EmailConfirmation, id)).AuthTicket;
            Ok(service.GetUsers(Req(r => { r.LoginType = LoginType.EmailConfirmation; r.AuthTicket = mailed; }, id)));
            Assert.Contains("Yetkisiz", Errors(service.GetUsers(Req(r => { r.LoginType = LoginType.EmailConfirmation; r.AuthTicket = null; }, id))));
            var other = NewUser("h7kicked", true);
            // usersid is a comma-terminated list of user ids, so one id is sent as, for example,
            // "42,".
            Ok(service.UsersOutOfSistem(Req(r => r.usersid = other + ",")));
            // UserOnline is read from the row itself, showing the sign-off was written to the
            // table.
            Assert.False(Repo<OctopusClientUsers>().GetById("", "UserID = " + other, 0, true, null).ResultT.UserOnline);
        }

        [Fact]
        public void UsersAreSavedListedChangedWalkedAndDeleted()
        {
            var id = NewUser("h7user", false);
            var user = service.GetUserID(Req(r => r.Id = id)).Users;
            Assert.Equal("h7user", user.UserName);
            user.UserFullName = "Seven";
            // Saving a user that already has an id updates it and returns the same id instead of
            // adding a row.
            Assert.Equal(id, service.SaveUsers(Req(r => r.Users = user)).Id);
            Assert.Equal("Seven", service.GetUsers(Req()).UserList.Single(u => u.UserID == id).UserFullName);
            Assert.Contains(service.GetUserList(Req(r => r.GetLastDate = true)).ActiveUserList, u => u.UserID == id);
            // The new password travels in usersid and the target user in UserId. The call returns
            // 1, and the next line reads the column back expecting the value as sent.
            Assert.Equal(1, service.ChangeUserPsw(Req(r => r.usersid = "newpw", id)).Id);
            Assert.Equal("newpw", Repo<OctopusClientUsers>().GetById("", "UserID = " + id, 0, true, null).ResultT.UserPassword);
            // Type 0 walks to the previous user, whose id lies between the admin's and this one's.
            // Type 1 from this newest user finds none and returns 0.
            Assert.InRange(service.PreviousNextUser(Req(r => r.Id = id)).Id, adminId, id - 1);
            Assert.Equal(0, service.PreviousNextUser(Req(r => r.Id = id, 0, 1)).Id);
            Ok(service.GetUserMobileID(Req()));
            // Deleting returns 1 for the removed user.
            Assert.Equal(1, service.DeleteUsers(Req(r => r.Id = id)).Id);
        }

        [Fact]
        public void AFailedSaveLeavesLaterSavesToReachTheDatabaseFile()
        {
            // Without UserMenuStr and UserImageBase64 the save reports an error.
            Assert.True(service.SaveUsers(Req(r => r.Users = new OctopusClientUsers { UserName = "h7nomenu", UserFullName = "h7nomenu" })).HasError);
            var id = NewUser("h7aftererror", false);
            // The name is read through FromFile on Db, not through the service, so the check
            // covers whether the save following the error reached the customer database.
            Assert.Equal("h7aftererror", Assert.Single(FromFile(Db, "select UserName from OCTOPOD_CLIENT_USERS where UserID = " + id)));
        }

        [Fact]
        public void PendingTasksOfAUserAreListedWithTheirFormNames()
        {
            // The project's only form is H7FORM with Help "Form Seven". The pending list must show
            // that Help text as its display name, while a form missing from the project keeps its
            // own name.
            var detail = new OctopusProjectDetail { Forms = new List<OctopusForms> { new OctopusForms { Name = "H7FORM", Help = "Form Seven" } }, Items = new List<OctopusItems>(), Actions = new List<OctopusActions>(), WorkFlow = new List<OctopusWorkFlow>() };
            // The project data is the serialized detail compressed with Tools.Compress, which is
            // where the service finds the form definitions.
            var project = Repo<OctopusProject>().Save(new OctopusProject { ProjectName = "h7", CreateDate = DateTime.Now, UpdateDate = DateTime.Now, ProjectData = Tools.Compress(Serialize(detail)), Active = true }, true).ResultInt;
            var closed = 0;
            // document, user, state: document 8's latest unassigned step is closed, so its task is no longer pending; document 9's form is not in the project
            foreach (var f in new[] { new[] { 7, adminId, 0 }, new[] { 7, 0, 0 }, new[] { 8, adminId, 0 }, new[] { 8, 0, 0 }, new[] { 8, 0, 1 }, new[] { 9, adminId, 0 }, new[] { 9, 0, 0 } })
            {
                // Document 9's rows name a form the project lacks. Every row shares the step name
                // and process value.
                var fid = Repo<OctopusWorkFlows>().Save(new OctopusWorkFlows { FlowProjectID = project, FlowFormName = f[0] == 9 ? "H7GONE" : "H7FORM", FlowDocumentID = f[0], FlowItemName = "step", FlowUserID = f[1], FlowState = f[2], FlowProses = "a1", FlowDateTime = DateTime.Now, FlowEndDateTime = DateTime.Now }, true).ResultInt;
                // closed keeps the id of document 8's row assigned to the admin, which
                // GetWorkFlowActionID is asked for at the end.
                if (f[0] == 8 && f[1] > 0) closed = fid;
            }
            // Only this project's flows are kept, and ordering by document fixes the comparison
            // order.
            var mine = service.GetUserInformationList(Req()).WorkFlowses.Where(f => f.FlowProjectID == project).OrderBy(f => f.FlowDocumentID);
            // Documents 7 and 9 each have an assigned and an unassigned row yet appear once each,
            // so the list holds one entry per pending document.
            Assert.Equal(new[] { 7, 9 }, mine.Select(f => f.FlowDocumentID));
            Assert.Equal(new[] { "Form Seven", "H7GONE" }, mine.Select(f => f.FlowFormDisplayName));
            // Document 8's assigned row is still found by its id, although that document no longer
            // shows as pending.
            Assert.Equal(8, service.GetWorkFlowActionID(Req(r => r.Id = closed)).WorkFlow.FlowDocumentID);
        }

        [Fact]
        public void FormTypesAreSavedReadWalkedAndDeleted()
        {
            // Project 7007 is used only here, so the lookups by project below find just this form
            // type.
            var id = service.SaveFormType(Req(r => r.FormTypes = new OctopusFormTypes { ProjectID = 7007, FormName = "H7FT", FormType = "Invoice", FormTableName = "T7" })).Id;
            Assert.True(id > 0);
            Assert.Equal(id, service.GetFormType(Req(r => r.projectid = 7007)).OctopusFormTypeses.Single().FormTypeID);
            // DataTableMobile holds the project's form types as text with a newline after each, so
            // one type gives "Invoice\n".
            Assert.Equal("Invoice\n", service.GetFormTypeIDProject(Req(r => r.projectid = 7007)).DataTableMobile);
            Assert.Equal(id, service.GetFormTypeID(Req(r => { r.projectid = 7007; r.formname = "H7FT"; })).FormTypes.FormTypeID);
            // Type 1 asks for the next form type; from the newest one there is none and 0 comes
            // back.
            Assert.Equal(0, service.PreviousNextFormType(Req(r => r.Id = id, 0, 1)).Id);
            // Deletion is keyed by project and form name rather than FormTypeID, and returns 1.
            Assert.Equal(1, service.DeleteFormType(Req(r => { r.projectid = 7007; r.formname = "H7FT"; })).Id);
        }

        [Fact]
        public void IntegrationsAreSavedReadAndReachTheErpDocuments()
        {
            // These calls name the database in dbname and carry no customer or ticket.
            var docs = service.GetIntegrationDocumentList(new UserRequest { dbname = Db, lang = "en-US" });
            // The form-types table's entry carries its document id as text in DATA_TYPE. That id
            // is parsed and used to ask for the document's columns.
            var doc = int.Parse(docs.TableColumnLists.Single(t => t.COLUMN_NAME.StartsWith("OCTOPOD_FORM_TYPES (")).DATA_TYPE);
            var cols = service.GetDocumentColList(new UserRequest { dbname = Db, documentid = doc, lang = "en-US" });
            Assert.Contains(cols.OctopusIntegrationDetails, d => d.IntegrationColName == "FormName" && d.FullName == "Main");
            // Listing databases for Url must include the customer database Db.
            Assert.Contains(service.GetDbList(new UserRequest { dbname = Url, lang = "en-US" }).TableColumnLists, t => t.COLUMN_NAME == Db);

            var id = service.SaveIntegration(Req(r => r.OctopusIntegration = new OctopusIntegration { IntegrationName = "h7", IntegrationDBName = Db, IntegrationDocumentID = doc, Details = cols.OctopusIntegrationDetails.ToList() })).Id;
            Assert.True(id > 0);
            // Reading the integration back gives as many details as were sent.
            Assert.Equal(cols.OctopusIntegrationDetails.Count, service.GetIntegration(Req()).OctopusIntegrations.Single(i => i.IntegrationID == id).Details.Count);
            Assert.Equal("h7", service.GetIntegrationID(Req(r => r.Id = id)).OctopusIntegration.IntegrationName);
            // Type 1 from the newest integration yields 0.
            Assert.Equal(0, service.PreviousNextIntegration(Req(r => r.Id = id, 0, 1)).Id);
            Assert.Equal(1, service.DeleteIntegration(Req(r => r.Id = id)).Id);
        }

        [Fact]
        public void AMistypedErpDatabaseIsReportedNotRead()
        {
            // An unknown database name is answered with a single message carrying the SQL Server
            // error text, and with no column details.
            var cols = service.GetDocumentColList(new UserRequest { dbname = "H7_NO_SUCH_ERP", documentid = 1, lang = "en-US" });
            Assert.StartsWith("Cannot open database", Assert.Single(cols.MessageList).Message);
            Assert.Empty(cols.OctopusIntegrationDetails);
            Assert.True(service.GetIntegrationDocumentList(new UserRequest { dbname = "H7_NO_SUCH_ERP", lang = "en-US" }).HasError);
        }

        [Fact]
        public void ClientLicenceIsGrantedOnlyOnThisMachineWithinItsUserCount()
        {
            // check is built once and sent for every licence reading below.
            var check = Req(r => r.ManagerClient = "0");
            // Removing every params row leaves no licence, so the check reports that no record
            // exists.
            Repo<OctopusParams>().Delete("Delete From OCTOPOD_PARAMS", true);
            Assert.True(Says(service.GetClientLicense(check), "No license record found"));

            // The request carries the loopback address as externalIP and a detail for this
            // customer allowing 100 users. The same object is changed and sent again below.
            var licence = Req(r => { r.externalIP = "127.0.0.1"; r.OctopusParams = new OctopusParams { Detail = new OctopusParamsDetail { CustomerID = customerId, UserCount = 100 } }; });
            Ok(service.UpdateClientLicense(licence));
            Assert.Equal(100, service.GetClientLicense(check).OctopusParams.Detail.UserCount);
            // Naming "maintenance" with empty dbname and externalIP returns 1, after which the
            // stored licence reports SystemStop.
            Assert.Equal(1, service.SystemStartStop(Req(r => { r.Name = "maintenance"; r.dbname = ""; r.externalIP = ""; })).Id);
            Assert.True(service.GetClientLicense(check).OctopusParams.SystemStop);

            // Lowering the count to 1 while the admin and a Type 1 signed-in user are online makes
            // the check report that active users are full.
            licence.OctopusParams.Detail.UserCount = 1;
            NewUser("h7second", true);
            Ok(service.UpdateClientLicense(licence));
            Assert.True(Says(service.GetClientLicense(check), "The number of active users is full."));

            // This detail is written straight into ParamData, bypassing UpdateClientLicense, with
            // a MacAdress value the service then rejects as invalid licence information.
            var elsewhere = Serialize(new OctopusParamsDetail { UserCount = 100, MacAdress = "0A0B0C0D0E0F" });
            Repo<OctopusParams>().Update("Update OCTOPOD_PARAMS set ParamData = @D", true, new Dictionary<string, object> { { "@D", elsewhere } });
            Assert.True(Says(service.GetClientLicense(check), "Invalid license information available."));
        }

        [Fact]
        public void ViewsAreSavedReadAndDeleted()
        {
            // The view is addressed by project, form, Name and usersid, with its data in dbname.
            var view = Req(r => { r.projectid = 7; r.formname = "H7FORM"; r.Name = "grid"; r.usersid = "a7"; r.dbname = "{\"cols\":1}"; });
            Ok(service.SaveView(view));
            view.dbname = "{\"cols\":2}";
            // The second save with the same keys replaces the data rather than adding a view.
            // GetViewID therefore returns the second JSON, and one delete returns 1.
            Ok(service.SaveView(view));
            Assert.Equal("{\"cols\":2}", service.GetViewID(view).Views.ItemDataStr);
            Assert.Equal(1, service.DeleteView(view).Id);
        }

        [Fact]
        public void ChatsAndChatGroupsAreKeptAndRead()
        {
            var peer = NewUser("h7peer", false);
            Ok(service.SaveChat(Req(r => { r.Id = peer; r.Name = "hello"; r.chatfilelist = new byte[0]; })));
            // Counts messages from the admin in direct chat (GroupID 0) as the peer sees them. The
            // lambda is re-run to see the count change.
            Func<int> unread = () => service.GetChatState(Req(null, peer)).OctopodChatStates.Single(s => s.UserID == adminId && s.GroupID == 0).MessageCount;
            Assert.Equal(1, unread());
            // Reading the conversation as the peer marks the message read, dropping the unread
            // count to 0.
            var chat = service.GetChatList(Req(r => r.Id = adminId, peer)).OctopodChatList.Single(c => c.Message == "hello");
            Assert.Equal(0, unread());
            Assert.Equal("hello", service.GetChatID(Req(r => r.Id = chat.ChatID)).OctopodChatItem.Message);
            // User 0 falls back to the admin, and Type 2 becomes the admin's UserChatState, read
            // back from the row.
            Ok(service.ChangeChateState(Req(null, 0, 2)));
            Assert.Equal(2, Repo<OctopusClientUsers>().GetById("", "UserID = " + adminId, 0, true, null).ResultT.UserChatState);

            // The group is tied to a record (project 7, Type 3, Id 77), with its member ids listed
            // in dbname.
            Action<UserRequest> ofRecord = r => { r.Name = "team"; r.dbname = adminId + "," + peer; r.projectid = 7; r.Type = 3; r.Id = 77; };
            var gid = service.SaveChatGroup(Req(ofRecord)).Id;
            Assert.True(gid > 0);
            // Saving again for the same record returns the existing group id instead of making a
            // second group.
            Assert.Equal(gid, service.SaveChatGroup(Req(ofRecord)).Id);
            // A documentid naming the group renames it and replaces its members while keeping the
            // id.
            Assert.Equal(gid, service.SaveChatGroup(Req(r => { r.Name = "team renamed"; r.dbname = "" + adminId; r.documentid = gid; })).Id);
            Assert.Equal("team renamed", service.GetChatGroupID(Req(r => r.Id = gid)).OctopodChatGroup.GroupName);
            Assert.Equal(gid, service.GetChatGroupList(Req(ofRecord)).OctopodChatGroup.GroupID);
            // Without record fields the list form comes back, holding exactly this group.
            Assert.Single(service.GetChatGroupList(Req()).OctopodChatGroupList);
        }

        [Fact]
        public void WebApisAreSavedReadWalkedAndDeleted()
        {
            var id = service.SaveWebApi(Req(r => r.WebApi = new OctopodWebApi { ApiName = "h7api", CustomerID = customerId, Query = "select 1" })).Id;
            Assert.True(id > 0);
            Assert.Contains(service.GetWebApi(Req()).WebApis, a => a.ApiID == id);
            Assert.Equal("h7api", service.GetWebApiID(Req(r => r.Id = id)).WebApi.ApiName);
            // Type 1 from the newest web API yields 0.
            Assert.Equal(0, service.PreviousNextWebApi(Req(r => r.Id = id, 0, 1)).Id);
            Assert.Equal(1, service.DeleteWebApi(Req(r => r.Id = id)).Id);
        }

        [Fact]
        public void ATestCopyOfTheCustomerDatabaseIsMade()
        {
            // The copy's connection string, asked for with TestDb, must name Db with "_TEST", and
            // the copy must hold the same admin row.
            Ok(service.CreateTestDatabase(Req()));
            var test = Tools.GetConnectionString(Req(r => r.TestDb = true), false);
            Assert.Contains(Db + "_TEST;", test);
            Assert.Equal(adminId, new Repository<OctopusClientUsers>(test).GetById("", "UserName = 'admin'", 0, true, null).ResultT.UserID);
        }

        [Fact]
        public void ServiceFactsAreAnswered()
        {
            Assert.NotEmpty(service.GetServiceVersion(new UserRequest { lang = "en-US" }).Version);
            // The manager service's host and port come back in the AuthTicket field.
            Assert.Equal("127.0.0.1:8086", service.GetManagerUserService(new UserRequest { lang = "en-US" }).AuthTicket);
        }
    }
}
