/*
 * Drives the designer service end to end against the main database. Each test builds a two-form
 * project with Project, saves it through SaveProject, and checks the resulting tables, columns,
 * indexes, backups, authorities, mails or workflow history. It does so by querying the database
 * directly or by calling the service back. Request signs one client user in once under a lock and
 * stamps that ticket and user id on every request, so all tests share the sign-in. The key passed
 * to Project keeps each test's form, table and index names apart.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Text;
using Tellera.Manager.Service.Messages.Request;
using Tellera.Manager.Service.Models.Designer;
using Tellera.Manager.Service.Models.Document;
using Tellera.Manager.Service.Services;
using TELLERA.Repository.Classes;
using Xunit;
using static Tellera.Manager.Service.Tests.TestEnvironment;

namespace Tellera.Manager.Service.Tests
{
    /// <summary>
    /// Has no constructor: sign-in happens lazily in Request, and each test saves its own project
    /// under a distinct key.
    /// </summary>
    public class DesignerJobsTests
    {
        /// <summary>
        /// gate, userId and ticket are static so the single sign-in is shared by every test in the
        /// class.
        /// </summary>
        private static readonly object gate = new object();
        private static int userId;
        private static string ticket;
        /// <summary>
        /// The main database's connection string, used for the direct checks below.
        /// </summary>
        private static string Conn => ConfigurationManager.AppSettings["connection"];

        // Signs in the tests' own client user of the main database (CustomerID 0) as the designer does.
        private static DesignerRequest Request(Action<DesignerRequest> set = null)
        {
            TestEnvironment.Start();
            lock (gate)
            {
                // A null ticket means no sign-in yet. The tuple sets both the user id and the
                // ticket inside the lock, so SignInClient runs once.
                if (ticket == null) (userId, ticket) = SignInClient("designer6");
            }
            var request = new DesignerRequest { AuthTicket = ticket, UserId = userId, lang = "en-US" };
            // set runs after the ticket and user are stamped, so it can add or override fields.
            set?.Invoke(request);
            return request;
        }

        // Two forms: A (title, amount, a grid of two columns, an index, a mail action) and B (a note).
        private static OctopusProject Project(string key)
        {
            // FieldUserName becomes the column name, so txtTitle is stored as Title. A FieldType 8
            // grid gets a table named after the form table plus "_DETAIL" holding its GridColList
            // columns. The mail action's sender setting ends with the same number the SMTP sink is
            // opened with.
            return new OctopusProject
            {
                ProjectName = "P6_" + key, SaveType = 1, ProjectWorkFlowHtml = "<div>flow</div>",
                Forms = new List<OctopusForms>
                {
                    new OctopusForms { Name = key + "A", TableName = "T6_" + key + "A", DisplayName = "Form A", Visible = true, FormSave = true },
                    new OctopusForms { Name = key + "B", TableName = "T6_" + key + "B", DisplayName = "Form B", Visible = true, FormSave = true },
                },
                Items = new List<OctopusItems>
                {
                    new OctopusItems { FormID = key + "A", FieldName = "txtTitle", FieldUserName = "Title", FieldType = 2, FieldTableWidth = 50 },
                    new OctopusItems { FormID = key + "A", FieldName = "numAmount", FieldUserName = "Amount", FieldType = 3 },
                    new OctopusItems { FormID = key + "A", FieldName = "grid1", FieldUserName = "grid1", FieldType = 8 },
                    new OctopusItems { FormID = key + "B", FieldName = "txtNote", FieldUserName = "Note", FieldType = 2, FieldTableWidth = 100 },
                },
                GridColList = new List<TemplateDetailList>
                {
                    new TemplateDetailList { FieldID = "grid1", ColumnName = "ItemCode", ColumnType = 1, ColumnTableWidth = 30 },
                    new TemplateDetailList { FieldID = "grid1", ColumnName = "Qty", ColumnType = 3 },
                },
                FormIndex = new List<OctopusFormIndex> { new OctopusFormIndex { IndexID = "IX6_" + key, IndexFormID = key + "A", IndexColumns = "Title", IndexUnique = true } },
                Actions = new List<OctopusActions>
                {
                    new OctopusActions { ActionID = "mail6", FormID = key + "A", ItemName = "btnMail", ActionQuery = "to6@example.com", ActionQuery3 = "Subject " + key, ActionEditorValue = "Hello", ActionQuery5 = "from6@localhost\n127.0.0.1\n\nDesigner6\nfrom6@localhost\n0\n2532" },
                },
                FormAuthoritys = new List<OctopusFormAuthoritys>(),
                Tabs = new List<OctopusTabs>(),
                WorkFlow = new List<OctopusWorkFlow> { new OctopusWorkFlow { FieldName = "start", FieldType = "start" } },
                WorkFlowConnects = new List<OctopusWorkFlowConnection>(),
            };
        }

        private static int Save(OctopusProject project)
        {
            // The returned Id is the project id, which is kept when a project with its ProjectID
            // set is saved again.
            var response = new DesignerService().SaveProject(Request(r => r.Project = project));
            Assert.False(response.HasError, Errors(response));
            return response.Id;
        }

        /// <summary>
        /// Lists a table's column names from INFORMATION_SCHEMA, passing the table name as a
        /// parameter.
        /// </summary>
        private static IEnumerable<string> Columns(string table) =>
            new Repository<TableColumnList>(Conn).GetAll("select COLUMN_NAME,DATA_TYPE from INFORMATION_SCHEMA.COLUMNS where TABLE_NAME = @T", "", "", "", new Dictionary<string, object> { { "@T", table } }).ResultList.Select(c => c.COLUMN_NAME);

        /// <summary>
        /// Runs a scalar query and returns its integer result.
        /// </summary>
        private static int Count(string query) => new Repository<OctopusProjectBackup>(Conn).GetByInt(query).ResultInt;

        [Fact]
        public void SaveProjectCreatesFormTablesThenBacksUpAndAddsColumns()
        {
            var project = Project("Sv");
            var id = Save(project);
            Assert.Contains("Title", Columns("T6_SvA"));
            Assert.Contains("Qty", Columns("T6_SvA_DETAIL"));
            Assert.Contains("Note", Columns("T6_SvB"));
            // One form type row is written per form, so forms A and B give 2.
            Assert.Equal(2, Count("select COUNT(*) from OCTOPOD_FORM_TYPES where ProjectID = " + id));

            // With ProjectID set, the second save updates this project and returns the same id.
            project.ProjectID = id;
            project.Items.Add(new OctopusItems { FormID = "SvB", FieldName = "dtDue", FieldUserName = "DueDate", FieldType = 6 });
            project.GridColList.Add(new TemplateDetailList { FieldID = "grid1", ColumnName = "Price", ColumnType = 2 });
            // The index name holds an apostrophe; the check below doubles the quote inside the SQL
            // literal.
            project.FormIndex.Add(new OctopusFormIndex { IndexID = "IX6_O'Brien", IndexFormID = "SvA", IndexColumns = "Title,Amount" });
            // A GridMaster grid keeps its columns in the form's own table, so Colour lands in
            // T6_SvB rather than in a detail table.
            project.Items.Add(new OctopusItems { FormID = "SvB", FieldName = "grid2", FieldUserName = "grid2", FieldType = 8, GridMaster = true });
            project.GridColList.Add(new TemplateDetailList { FieldID = "grid2", ColumnName = "Colour", ColumnType = 24 });
            Assert.Equal(id, Save(project));
            Assert.Contains("Colour", Columns("T6_SvB"));
            Assert.Contains("DueDate", Columns("T6_SvB"));
            Assert.Contains("Price", Columns("T6_SvA_DETAIL"));
            // The update made exactly one backup of the earlier project.
            Assert.Equal(1, Count("select COUNT(*) from OCTOPOD_PROJECTS_BACKUP where ProjectIDOld = " + id));
            // The index from the first save survives, and the added one exists beside it.
            Assert.Equal(1, Count("select COUNT(*) from sys.indexes where object_id = object_id('T6_SvA') and name = 'IX6_Sv'"));
            Assert.Equal(1, Count("select COUNT(*) from sys.indexes where object_id = object_id('T6_SvA') and name = 'IX6_O''Brien'"));
        }

        [Fact]
        public void SavingPrunesBackupsOlderThanTwentyDaysBeyondTheLastTwenty()
        {
            var project = Project("Pr");
            // Setting ProjectID makes the next save an update, which writes a backup.
            var id = project.ProjectID = Save(project);
            var backups = new Repository<OctopusProjectBackup>(Conn);
            // Adds 21 backups dated thirty days back.
            for (var i = 0; i < 21; i++)
                backups.Save(new OctopusProjectBackup { ProjectIDOld = id, ProjectName = "old", CreateDate = DateTime.Now.AddDays(-30), UpdateDate = DateTime.Now }, true);
            Save(project);
            // 21 aged backups plus the 1 new one make 22. Aged ones beyond the latest 20 are
            // dropped, leaving 20, among them the new backup under the project's own name.
            Assert.Equal(20, Count("select COUNT(*) from OCTOPOD_PROJECTS_BACKUP where ProjectIDOld = " + id));
            Assert.Equal(1, Count("select COUNT(*) from OCTOPOD_PROJECTS_BACKUP where ProjectIDOld = " + id + " and ProjectName = 'P6_Pr'"));
        }

        [Fact]
        public void OpenProjectAppliesAuthorities()
        {
            // Giving a form name opens the project for that form only.
            var request = Request(r => r.formname = "OpA");
            var project = Project("Op");
            // AuthorityUsers lists the signed-in user for txtTitle alone.
            project.FormAuthoritys.Add(new OctopusFormAuthoritys { FormID = "OpA", AuthorityItems = "txtTitle", AuthorityUsersType = 1, AuthorityUsers = "0," + userId });
            request.projectid = Save(project);
            var opened = new DesignerService().GetProjectID(request).Project;
            // Only form A's three items come back: the listed txtTitle stays editable, while the
            // unlisted numAmount turns read-only.
            Assert.Equal(3, opened.Items.Count);
            Assert.False(opened.Items.Single(i => i.FieldName == "txtTitle").FieldReadOnly);
            Assert.True(opened.Items.Single(i => i.FieldName == "numAmount").FieldReadOnly);
            Assert.Single(opened.FormIndex);
        }

        [Fact]
        public void FindProjects()
        {
            var id = Save(Project("Fd"));
            var service = new DesignerService();
            Assert.Contains(service.GetProjectList(Request()).OctopusProjectLists, p => p.ProjectID == id && p.ProjectName == "P6_Fd");
            Assert.True(service.GetProjectCount(Request()).Id >= 1);
            Assert.False(string.IsNullOrEmpty(service.GetProjectUpdateDate(Request(r => r.projectid = id)).DataTableMobile));
            // The project is found from its number sent as text in formname.
            Assert.Equal(id, service.GetProjectIDofNumber(Request(r => r.formname = id.ToString())).Id);
        }

        [Fact]
        public void CopyAndRemoveProject()
        {
            var id = Save(Project("Cp"));
            var service = new DesignerService();
            // The copy gets a new, higher id. RemoveProject returns 1, and the copy then drops out
            // of the list.
            var copy = service.CopyProject(Request(r => r.projectid = id));
            Assert.True(copy.Id > id, Errors(copy));
            Assert.Equal(1, service.RemoveProject(Request(r => r.projectid = copy.Id)).Id);
            Assert.DoesNotContain(service.GetProjectList(Request()).OctopusProjectLists, p => p.ProjectID == copy.Id);
        }

        [Fact]
        public void SaveCustomerProject()
        {
            var project = Project("Cu");
            project.ProjectID = Save(project);
            var service = new DesignerService();
            // recordid 96 ties this customer copy to a record. Saving again with the same project
            // and record returns the same id.
            var response = service.SaveCustomerProject(Request(r => { r.Project = project; r.recordid = 96; }));
            Assert.False(response.HasError, Errors(response));
            Assert.True(response.Id > 0);
            Assert.Equal(response.Id, service.SaveCustomerProject(Request(r => { r.Project = project; r.recordid = 96; })).Id);
        }

        [Fact]
        public void BackupsAreListedAndPutBack()
        {
            var project = Project("Bk");
            var id = project.ProjectID = Save(project);
            // Dropping txtNote and saving again leaves the full version as the project's only
            // backup.
            project.Items.RemoveAll(i => i.FieldName == "txtNote");
            Save(project);
            var list = new Reports().GetProjectOldDateList(new ReportRequest { AuthTicket = Request().AuthTicket, UserId = userId, lang = "en-US", ProjeID = id });
            Assert.Equal(1, list.DataTable.Rows.Count);

            // The row's ProjectID is the backup's own id, not the project's.
            var backupId = Convert.ToInt32(list.DataTable.Rows[0]["ProjectID"]);
            var service = new DesignerService();
            // ChangeProject puts the backup (projectid) back into the project (Id) and returns 1.
            // Opened without a form name, the project lists its items under Detail, where txtNote
            // is back.
            Assert.Equal(1, service.ChangeProject(Request(r => { r.projectid = backupId; r.Id = id; })).Id);
            var opened = service.GetProjectID(Request(r => r.projectid = id));
            Assert.Contains(opened.Project.Detail.Items, i => i.FieldName == "txtNote");
        }

        [Fact]
        public void WorkFlowHistory()
        {
            var request = Request(r => { r.projectid = 9606; r.formname = "WfA"; r.recordid = 7; });
            // The workflow row belongs to the signed-in user on project number 9606, which is used
            // only here.
            new Repository<OctopusWorkFlows>(Conn).Save(new OctopusWorkFlows { FlowProjectID = 9606, FlowFormName = "WfA", FlowDocumentID = 7, FlowUserID = userId, FlowProses = "1", FlowItemName = "step1", FlowDateTime = DateTime.Now, FlowEndDateTime = DateTime.Now }, true);
            Assert.Equal("designer6", new DesignerService().GetWorkFlowActionList(request).WorkFlowLists.Single().UserName);
        }

        [Fact]
        public void FormMailIsSentWithItsReportLoggedAndDeleted()
        {
            var project = Project("Ml");
            // ActionQuery4 names the report layout file. ActionQuery2 selects extra recipients,
            // with $PtxtOwner taken from formdata as a parameter.
            project.Actions[0].ActionQuery4 = "Rpt6";
            project.Actions[0].ActionValueElem = "8";
            project.Actions[0].ActionQuery2 = "select UserEmail from OCTOPOD_CLIENT_USERS where UserFullName = $PtxtOwner";
            // A report filled by another action's query from the form's values (as parameters), mailed from a sender setting of address and host only.
            project.Actions.Add(new OctopusActions { ActionID = "rep6", FormID = "MlA", ActionQuery = "select Title, Amount from T6_MlA where Title = $PtxtTitle" });
            // mail6b takes a Cc from $PtxtCc and attaches Rpt6b, whose layout Tag names rep6, so
            // rep6's query fills that report.
            project.Actions.Add(new OctopusActions { ActionID = "mail6b", FormID = "MlA", ActionQuery = "to6@example.com", ActionQuery2 = "$PtxtCc", ActionQuery3 = "Owner", ActionEditorValue = "Hello", ActionQuery4 = "Rpt6b", ActionValueElem = "8", ActionQuery5 = "from6b@localhost\n127.0.0.1" });
            var id = Save(project);
            // Rows go straight into the form table the save created. The second row's title is
            // what the second mail's report selects.
            new Repository<TableColumnList>(Conn).Update("insert into T6_MlA (Title, Amount) values (@Title, 12)", true, new Dictionary<string, object> { { "@Title", "Widget6" } });
            new Repository<TableColumnList>(Conn).Update("insert into T6_MlA (Title, Amount) values (@Title, 7)", true, new Dictionary<string, object> { { "@Title", "O'Brien" } });
            // This user's full name equals the txtOwner value, so ActionQuery2 returns this user's
            // email as an extra recipient.
            new Repository<OctopusClientUsers>(Conn).Save(new OctopusClientUsers { UserName = "obrien6", UserFullName = "O'Brien", UserEmail = "pat.obrien+ml@example.info", UserMenu = new byte[0], UserImage = new byte[0] });
            // Layouts are read from ClientPath, Uploads, ReportFiles, the project id and then
            // ActionQuery4 plus ".repx". A layout's DisplayName names the attached CSV file.
            var folder = Path.Combine(ConfigurationManager.AppSettings["ClientPath"], "Uploads", "ReportFiles", id.ToString());
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, "Rpt6.repx"), "<XtraReportsLayoutSerializer DisplayName=\"Invoice6\" />");
            File.WriteAllText(Path.Combine(folder, "Rpt6b.repx"), "<XtraReportsLayoutSerializer DisplayName=\"Owner6\" Tag=\"rep6\" />");

            var service = new DesignerService();
            // The same document fields serve the send and the log reads, since the logs are asked
            // for by project, form and document.
            Action<DesignerRequest> document = r => { r.projectid = id; r.formname = "MlA"; r.Id = 1; };
            using (var sink = new SmtpSink(2532))
            {
                var sent = service.SendEmail(Request(r => { document(r); r.actionid = "mail6"; r.formdata = new Dictionary<string, string> { { "txtOwner", "O'Brien" } }; }));
                Assert.False(sent.HasError, Errors(sent));
                var message = sink.Messages.Single();
                Assert.Contains("RCPT TO:<to6@example.com>", message);
                Assert.Contains("RCPT TO:<pat.obrien+ml@example.info>", message);
                Assert.Contains("Subject: Subject Ml", message);
                // From the attachment header, the first two lines are skipped. The lines up to the
                // first blank one are then joined as the base64 body and decoded.
                var csv = string.Concat(message.Substring(message.IndexOf("filename=Invoice6.csv")).Split('\n').Skip(2).TakeWhile(l => l.Trim().Length > 0));
                Assert.Contains("Widget6,12", Encoding.UTF8.GetString(Convert.FromBase64String(csv)));
            }
            // The send left one log row for the document, marked as a success.
            var logs = service.GetMailLogs(Request(document)).MailLogses;
            Assert.True(logs.Single().Result);
            // DeleteMailLog takes the log ids as text and returns 1, after which the document has
            // no logs.
            Assert.Equal(1, service.DeleteMailLog(Request(r => r.ids = logs[0].LID.ToString())).Id);
            Assert.Empty(service.GetMailLogs(Request(document)).MailLogses);

            using (var sink = new SmtpSink())
            {
                // No document Id is set here. txtTitle feeds rep6's query, and txtCc becomes the
                // Cc address.
                var sent = service.SendEmail(Request(r => { r.projectid = id; r.formname = "MlA"; r.actionid = "mail6b"; r.formdata = new Dictionary<string, string> { { "txtTitle", "O'Brien" }, { "txtCc", "selection.team@example.com" } }; }));
                Assert.False(sent.HasError, Errors(sent));
                var message = sink.Messages.Single();
                // The sender is the first line of the action's two-line setting.
                Assert.Contains("MAIL FROM:<from6b@localhost>", message);
                Assert.Contains("RCPT TO:<selection.team@example.com>", message); // an address, though the value put in holds "select"
                var csv = string.Concat(message.Substring(message.IndexOf("filename=Owner6.csv")).Split('\n').Skip(2).TakeWhile(l => l.Trim().Length > 0));
                // The report row was selected by the apostrophe title passed as a parameter.
                Assert.Contains("O'Brien,7", Encoding.UTF8.GetString(Convert.FromBase64String(csv)));
            }
        }

        [Fact]
        public void MailToAMalformedAddressIsRefusedAndLogged()
        {
            var project = Project("Bd");
            // With a recipient that is not an address, the send fails with the service's error
            // text before anything reaches the sink. A failed log row keeps the address in Mails.
            project.Actions[0].ActionQuery = "not-an-address";
            var id = Save(project);
            var service = new DesignerService();
            using (var sink = new SmtpSink(2532))
            {
                var sent = service.SendEmail(Request(r => { r.projectid = id; r.formname = "BdA"; r.actionid = "mail6"; r.Id = 3; }));
                Assert.Equal("Hatalı Mail Adresi", Errors(sent));
                Assert.Empty(sink.Messages);
            }
            var log = service.GetMailLogs(Request(r => { r.projectid = id; r.formname = "BdA"; r.Id = 3; })).MailLogses.Single();
            Assert.False(log.Result);
            Assert.Equal("not-an-address", log.Mails);
        }

        [Fact]
        public void OnlyCountSavesTheSentDetailAndAProjectStoredWithoutIndexesSavesAgain()
        {
            var project = Project("Oc");
            var id = project.ProjectID = Save(project);
            var service = new DesignerService();
            var opened = service.GetProjectID(Request(r => r.projectid = id)).Project;
            // The opened detail has its indexes removed before it is saved back.
            opened.Detail.FormIndex = null;
            opened.SaveType = 1;
            // With OnlyCount the detail is stored as sent, so FormIndex stays null when the
            // project is read back.
            Assert.Equal(id, service.SaveProject(Request(r => { r.Project = opened; r.OnlyCount = true; })).Id);
            Assert.Null(service.GetProjectID(Request(r => r.projectid = id)).Project.Detail.FormIndex);

            // A full save of the original project over it keeps the same id, and opening form OcA
            // shows its single index again.
            Assert.Equal(id, Save(project));
            Assert.Single(service.GetProjectID(Request(r => { r.projectid = id; r.formname = "OcA"; })).Project.FormIndex);
        }
    }
}
