/*
 * Drives the form-data service end to end against one shared project. Setup builds a client user,
 * a three-form project and an integration of orders into notes, and every test calls it first.
 * Request, Data and SaveOrder build FormsRequest objects bound to the user, ticket and project
 * that Setup stores in static fields. Rows reads tables back through the same service, so each
 * test saves through the service and then checks the stored rows. The tests share the project's
 * tables, so each one picks out its own records by customer name or by the id a save returns.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using SharpCompress.Common;
using SharpCompress.Writers;
using Tellera.Manager.Service.Messages.Request;
using Tellera.Manager.Service.Models;
using Tellera.Manager.Service.Models.Designer;
using Tellera.Manager.Service.Models.Document;
using Tellera.Manager.Service.ModelService;
using Tellera.Manager.Service.Services;
using TELLERA.Repository.Classes;
using Xunit;
using static Tellera.Manager.Service.Tests.TestEnvironment;

namespace Tellera.Manager.Service.Tests
{
    public class FormDataJobsTests
    {
        /// <summary>
        /// Serializes Setup, so two tests starting at once build the project only once.
        /// </summary>
        private static readonly object gate = new object();
        /// <summary>
        /// Both ids are filled by Setup; a projectId above zero is the sign that setup has
        /// finished.
        /// </summary>
        private static int userId, projectId;
        private static string ticket;
        /// <summary>
        /// Default grid payload of two rows, Bolt with Qty 3 and Nut with Qty 5, each with a
        /// UserDetailTableID of "0" as a new row. The read and remove tests count on exactly these
        /// two detail rows per order.
        /// </summary>
        private const string TwoLines = "[{\"UserDetailTableID\":\"0\",\"Product\":\"Bolt\",\"Qty\":\"3\"},{\"UserDetailTableID\":\"0\",\"Product\":\"Nut\",\"Qty\":\"5\"}]";

        // A client user; a project (SaveType 1): orders (grid, extra note form, mail and ERP actions on
        // conditions), notes, price lists (master grid), a workflow; an integration of orders into notes.
        private static void Setup()
        {
            lock (gate)
            {
                // Later callers return here once the project exists; the check sits inside the
                // lock so a waiting caller sees the finished project.
                if (projectId > 0) return;
                TestEnvironment.Start();
                (userId, ticket) = SignInClient("formjobs");
                // The mail actions address this user, so the user is given an email address
                // straight through the repository; userId is an int, so the concatenated SQL holds
                // only digits.
                new Repository<OctopusClientUsers>(ConfigurationManager.AppSettings["connection"]).Update("update OCTOPOD_CLIENT_USERS set UserEmail = 'formjobs@example.com' where UserID = " + userId);

                // Forms come from "name:table" pairs split at the colon, so "FrmOrder:FJ_ORDER"
                // gives form FrmOrder over table FJ_ORDER. Grid columns come from
                // "field:column:type" triples, so "grdLines:Qty:3" gives column Qty of type 3 in
                // grid grdLines.
                var project = new OctopusProject
                {
                    ProjectName = "FormJobs", SaveType = 1, ProjectWorkFlowHtml = "", IntegrationDbName = "",
                    Forms = new[] { "FrmOrder:FJ_ORDER", "FrmNote:FJ_NOTE", "FrmPrices:FJ_PRICE" }.Select(f => new OctopusForms { Name = f.Split(':')[0], TableName = f.Split(':')[1], DisplayName = f, Visible = true, FormSave = true }).ToList(),
                    Items = new List<OctopusItems>
                    {
                        Item("FrmOrder", "txtCustomer", "Customer", 2), Item("FrmOrder", "txtDate", "OrderDate", 6), Item("FrmOrder", "grdLines", "Lines", 8),
                        Item("FrmNote", "txtNote", "Note", 2), Item("FrmNote", "txtMaster", "MasterID", 3), Item("FrmNote", "txtFormKey", "FormKey", 3), Item("FrmNote", "imgSign", "Signature", 9),
                        Item("FrmPrices", "txtList", "ListName", 2), Item("FrmPrices", "grdPrices", "Prices", 8),
                    },
                    GridColList = new[] { "grdLines:Product:1", "grdLines:Qty:3", "grdPrices:Item:1", "grdPrices:Price:2" }.Select(c => c.Split(':'))
                        .Select(c => new TemplateDetailList { FieldID = c[0], ColumnName = c[1], ColumnType = int.Parse(c[2]), ColumnTableWidth = 50 }).ToList(),
                    Actions = new List<OctopusActions>
                    {
                        new OctopusActions { ActionID = "actNote", FormID = "FrmOrder", Action = "13", ActionType = "17", ActioOpenFormName = "FrmNote", ActionExtraIDField = "txtMaster", ActionExtraFormTypeField = "txtFormKey", ActionConditionalRun = "" },
                        new OctopusActions { ActionID = "actMail", FormID = "FrmOrder", Action = "", ActionType = "22", ActionConditionalRun = "select case when '$PtxtCustomer' = 'Mail Co' then 1 else 0 end",
                            ActionQuery = "buyer@example.com", ActionQuery2 = "", ActionQuery3 = "Order saved", ActionQuery5 = "octopod@localhost\n127.0.0.1\n\nOctopod\noctopod@localhost\n0\n2534" },
                        new OctopusActions { ActionID = "actErp", FormID = "FrmOrder", Action = "", ActionType = "40", ActionConditionalRun = "select case when '$PtxtCustomer' = 'Erp Co' then 1 else 0 end",
                            ActionQuery = "select case when $PtxtCustomer = 'Erp Co' then 1 else 0 end" },
                    },
                    WorkFlow = new List<OctopusWorkFlow>
                    {
                        new OctopusWorkFlow { FieldType = "a1", FieldName = "wStart" }, new OctopusWorkFlow { FieldType = "a13", FieldName = "wEnd" }, new OctopusWorkFlow { FieldType = "a23", FieldName = "wCheck" },
                        // a second flow: a mail with the files of the customer's orders, then a note of the customer (the values go as parameters)
                        new OctopusWorkFlow { FieldType = "a7", FieldName = "wAsk", FieldQuery = "flow@example.com" },
                        new OctopusWorkFlow { FieldType = "a17", FieldName = "wMail", FieldVarible = "wAsk", FieldEmail = "Order $PCustomer$",
                            FieldQuery3 = "select F.FileName, F.FileContent from OCTOPOD_FILES F, FJ_ORDER O where F.FormName = 'FrmOrder' and F.TableID = O.UserTableID and O.Customer = $PCustomer$" },
                        new OctopusWorkFlow { FieldType = "a26", FieldName = "wCopy", FieldQuery = "insert into FJ_NOTE (Note, MasterID) values ($PCustomer$, $PUserTableID$)" },
                        // the last step of the first flow: its user gets the report that its query names
                        new OctopusWorkFlow { FieldType = "a23", FieldName = "wReview", FieldVisible = true, FieldTypeOption = "8", FieldQuery = "select 'Review' from FJ_ORDER where Customer = '$PCustomer'",
                            Detail = new List<OctopusWorkFlowDetail> { new OctopusWorkFlowDetail { ItemValue = userId.ToString() } } },
                    },
                    WorkFlowConnects = new List<OctopusWorkFlowConnection> { new OctopusWorkFlowConnection { Source = "wStart", Target = "wEnd", UserName = "" }, new OctopusWorkFlowConnection { Source = "wEnd", Target = "wReview" },
                        new OctopusWorkFlowConnection { Source = "wAsk", Target = "wMail" }, new OctopusWorkFlowConnection { Source = "wMail", Target = "wCopy" } },
                    Tabs = new List<OctopusTabs>(), FormAuthoritys = new List<OctopusFormAuthoritys>(), FormIndex = new List<OctopusFormIndex>(),
                };
                // The last item is grdPrices, so the price form's grid becomes a master grid; the
                // first test expects each of its rows stored as a separate FJ_PRICE record.
                project.Items.Last().GridMaster = true;
                // Product must have a value; the first test sends a third grid row with an empty
                // Product and expects only Bolt and Nut to be stored.
                project.GridColList.Single(c => c.ColumnName == "Product").ColumnNotNull = true;
                project.GridColList.Single(c => c.ColumnName == "Item").ColumnFilterValue = "select case when '$PItem' = '' then 0 else 1 end";
                // The project is saved through the designer service, which reports success as an
                // Id above zero.
                var saved = new DesignerService().SaveProject(new DesignerRequest { AuthTicket = ticket, UserId = userId, lang = "en-US", Project = project });
                Assert.True(saved.Id > 0, Errors(saved));

                var users = new UserService();
                // Picks the FJ_NOTE entry from the integration document list; its DATA_TYPE text
                // is parsed below as the document id.
                var doc = users.GetIntegrationDocumentList(new UserRequest { AuthTicket = ticket, UserId = userId, lang = "en-US", dbname = "TELLERA_OCTOPOD" }).TableColumnLists.First(t => t.COLUMN_NAME.StartsWith("FJ_NOTE ("));
                // Maps the order's $PCustomer value into FJ_NOTE.Note. The ERP and integration
                // tests then follow the order's IntegrationID to a note whose Note equals the
                // customer.
                var integration = users.SaveIntegration(new UserRequest { AuthTicket = ticket, UserId = userId, lang = "en-US", OctopusIntegration = new OctopusIntegration
                {
                    IntegrationName = "Orders to notes", IntegrationType = 1, IntegrationDBName = "TELLERA_OCTOPOD", IntegrationDocumentID = int.Parse(doc.DATA_TYPE), IntegrationDataSourceID = 0,
                    IntegrationProjectID = saved.Id, IntegrationProjectFormName = "FrmOrder",
                    Details = new List<OctopusIntegrationDetail> { new OctopusIntegrationDetail { FullName = "Main", IntegrationColName = "Note", ColName = "$PCustomer", IntegrationDataType = "String" } },
                } });
                Assert.True(integration.Id > 0, Errors(integration));
                // Assigned last, so a setup that fails an assertion leaves projectId at 0 and the
                // next test tries again from the start.
                projectId = saved.Id;
            }
        }


        /// <summary>
        /// Only type 2 gets a table width (50), and only type 3 gets the "n0" format. For example,
        /// Item("FrmNote", "txtMaster", "MasterID", 3) gets width 0 and format "n0".
        /// </summary>
        private static OctopusItems Item(string form, string name, string column, int type) =>
            new OctopusItems { FormID = form, FieldName = name, FieldUserName = column, FieldType = type, FieldTableWidth = type == 2 ? 50 : 0, FieldFormat = type == 3 ? "n0" : null };

        /// <summary>
        /// Defaults to the order form and a new record (Id 0). The query text serves as a where
        /// clause for list reads and as SQL text for query and column-list calls.
        /// </summary>
        private static FormsRequest Request(string form = "FrmOrder", string table = "FJ_ORDER", int id = 0, string query = null) =>
            new FormsRequest { AuthTicket = ticket, UserId = userId, lang = "en-US", projectid = projectId, formname = form, tablename = table, Id = id, query = query };

        /// <summary>
        /// txtCustomer and txtList take the same value, so one dictionary serves both FrmOrder and
        /// FrmPrices. An empty id and updateDate mean a new record; an edit passes the record id
        /// and the UpdateDate read back from the service.
        /// </summary>
        private static Dictionary<string, string> Data(string customer, string grid, string id = "", string updateDate = "") => new Dictionary<string, string>
            { { "UserTableID", id }, { "UpdateDate", updateDate }, { "IntegrationID", "0" }, { "filecopyid", "" }, { "txtCustomer", customer }, { "txtList", customer }, { "griddata", grid } };

        /// <summary>
        /// Saves a new order and returns its id. The callback runs after formdata is filled, so it
        /// can replace griddata or attach extra forms and files before the save.
        /// </summary>
        private static int SaveOrder(string customer, Action<FormsRequest> more = null)
        {
            var request = Request();
            request.formdata = Data(customer, TwoLines);
            more?.Invoke(request);
            var res = new FormsService().SaveAndUpdateDataNewForm(request);
            Assert.True(res.Id > 0, Errors(res));
            return res.Id;
        }

        /// <summary>
        /// An extra note saved under actNote with no MasterID or FormKey of its own. The first test
        /// expects both filled from the order, matching the action's ActionExtraIDField and
        /// ActionExtraFormTypeField.
        /// </summary>
        private static ExtraFormData Note(string text) => new ExtraFormData
        {
            ExtraFormName = "FrmNote", ExtraTableName = "FJ_NOTE", ExtraProjectID = projectId, ActionID = "actNote", ExtraIsActive = true,
            FormData = new Dictionary<string, string> { { "UserTableID", "" }, { "filecopyid", "" }, { "griddata", "" }, { "txtNote", text } },
        };

        /// <summary>
        /// Reads a table's rows for the given where clause; the form name stays FrmOrder and only
        /// the table name changes.
        /// </summary>
        private static DataTable Rows(string table, string where) => new FormsService().GetUserFormDataListDataTable(Request(table: table, query: where)).DataTable;

        [Fact]
        public void SavesNewRecordsWithGridRowsExtraFormsAndMasterGridRows()
        {
            Setup();
            // Adds a third grid row whose Product is empty, which the not-null Product column
            // keeps out of FJ_ORDER_DETAIL.
            var id = SaveOrder("ACME", r => { r.ExtraFormData = new List<ExtraFormData> { Note("call first") }; r.formdata["griddata"] = TwoLines.Replace("}]", "},{\"UserDetailTableID\":\"0\",\"Product\":\"\",\"Qty\":\"1\"}]"); });
            var order = Rows("FJ_ORDER", "UserTableID = " + id).Rows[0];
            // OrderDate has no entry in the form data, and the stored value is expected to be 30
            // December 1899.
            Assert.Equal(new DateTime(1899, 12, 30), order["OrderDate"]);
            Assert.Equal(new[] { "Bolt", "Nut" }, Rows("FJ_ORDER_DETAIL", "MasterTableID = " + id).AsEnumerable().Select(r => r["Product"]));
            var note = Rows("FJ_NOTE", "MasterID = " + id).Rows.Cast<DataRow>().Single();
            Assert.Equal("call first", note["Note"]);
            // The note's FormKey must equal the order's FormTypeID, copied through the action's
            // form-type field.
            Assert.Equal(order["FormTypeID"], note["FormKey"]);

            var prices = Request("FrmPrices", "FJ_PRICE");
            // Sends two price rows under the list name "Spring"; with a master grid, each row
            // becomes its own FJ_PRICE record.
            prices.formdata = Data("Spring", "[{\"UserTableID\":\"0\",\"Item\":\"Bolt\",\"Price\":\"1.5\"},{\"UserTableID\":\"0\",\"Item\":\"Nut returned\",\"Price\":\"0.25\"}]");
            var res = new FormsService().SaveAndUpdateDataNewForm(prices);
            var rows = Rows("FJ_PRICE", "ListName = 'Spring'").AsEnumerable();
            Assert.Equal(new[] { "Bolt:1.5", "Nut returned:0.25" }, rows.Select(r => r["Item"] + ":" + r["Price"]));
            // For a master grid, the id the save returns is the largest UserTableID among the
            // records it wrote.
            Assert.True(res.Id == rows.Max(r => (int)r["UserTableID"]), Errors(res));
        }

        [Fact]
        public void EditsARecordUpdatingAndDeletingGridRowsButNotAStaleCopy()
        {
            Setup();
            var id = SaveOrder("Edit Co");
            var lines = Rows("FJ_ORDER_DETAIL", "MasterTableID = " + id);
            // The record's current UpdateDate is read from the service and sent back with the
            // edit, so the concurrency check accepts it.
            var updateDate = new FormsService().GetUserFormDataList(Request(id: id)).SelectItemList.First(s => s.Text == "UpdateDate").Value;
            var request = Request();
            // Keeps the first detail row by its UserDetailTableID and changes its Qty from 3 to 7.
            request.formdata = Data("Edited Co", "[{\"UserDetailTableID\":\"" + lines.Rows[0]["UserDetailTableID"] + "\",\"Product\":\"Bolt\",\"Qty\":\"7\"}]", id.ToString(), updateDate);
            // Detail rows to drop are given as a comma-separated id list, trailing comma included;
            // the second row is removed.
            request.deleterows = lines.Rows[1]["UserDetailTableID"] + ",";
            var res = new FormsService().SaveAndUpdateDataNewForm(request);
            Assert.True(res.Id == id, Errors(res));
            Assert.Equal(7, Rows("FJ_ORDER_DETAIL", "MasterTableID = " + id).Rows.Cast<DataRow>().Single()["Qty"]);

            // A copy read before someone else saved the record is refused.
            request.formdata = Data("Stale Co", TwoLines, id.ToString(), "1/1/2020 10:00:00 AM");
            res = new FormsService().SaveAndUpdateDataNewForm(request);
            // The refused save returns Id 0, carries the service's concurrent-edit message, and
            // leaves the customer as "Edited Co".
            Assert.Equal(0, res.Id);
            Assert.Contains("Başka Kullanıcı", Errors(res));
            Assert.Equal("Edited Co", Rows("FJ_ORDER", "UserTableID = " + id).Rows[0]["Customer"]);
        }

        [Fact]
        public void RunsTheConditionalMailAndErpActionsOfASave()
        {
            Setup();
            // Collects the mail sent while the block runs.
            using (var sink = new SmtpSink(2534))
            {
                // Quiet Co matches neither the mail condition nor the ERP condition, so it adds no
                // mail to the count below.
                SaveOrder("Quiet Co");
                var id = SaveOrder("Mail Co");
                // Two mails for Mail Co, one for each of the two TwoLines rows.
                Assert.Equal(2, sink.Messages.Count(m => m.Contains("buyer@example.com"))); // one per grid row

                // A row added on an edit, with an empty cell, gets its mail, logged under the row's new id.
                var request = Request();
                // Adds a Washer row with id "0" and a null Qty, sending the current UpdateDate so
                // the edit is accepted.
                request.formdata = Data("Mail Co", "[{\"UserDetailTableID\":\"0\",\"Product\":\"Washer\",\"Qty\":null}]", id.ToString(), new FormsService().GetUserFormDataList(Request(id: id)).SelectItemList.First(s => s.Text == "UpdateDate").Value);
                var res = new FormsService().SaveAndUpdateDataNewForm(request);
                Assert.True(res.Id == id, Errors(res));
                // The new row brings the count from 2 to 3.
                Assert.Equal(3, sink.Messages.Count(m => m.Contains("buyer@example.com")));
                // The mail log's DetailIDs, sorted, must match the order's three detail row ids,
                // including the id just given to Washer.
                Assert.Equal(Rows("FJ_ORDER_DETAIL", "MasterTableID = " + id).AsEnumerable().Select(r => (int)r["UserDetailTableID"]),
                    MailService.GetMailLogs(projectId, "FrmOrder", id, ConfigurationManager.AppSettings["connection"], userId).Select(l => l.DetailID).OrderBy(d => d));
            }
            // Erp Co meets actErp's condition, and the order's IntegrationID then leads to a note
            // holding the customer name.
            var erp = SaveOrder("Erp Co");
            Assert.Equal("Erp Co", Rows("FJ_NOTE", "UserTableID = " + Rows("FJ_ORDER", "UserTableID = " + erp).Rows[0]["IntegrationID"]).Rows[0]["Note"]);
        }

        [Fact]
        public void ReadsFormData()
        {
            Setup();
            var first = SaveOrder("Read Co", r => r.ExtraFormData = new List<ExtraFormData> { Note("read me") });
            var second = SaveOrder("Read Co 2");
            var forms = new FormsService();
            var list = forms.GetUserFormDataList(Request(id: first)).SelectItemList;
            // CreateUserName comes from the client user signed in as "formjobs" in Setup.
            Assert.Equal("Read Co/formjobs", list.First(s => s.Text == "Customer").Value + "/" + list.First(s => s.Text == "CreateUserName").Value);
            // For the detail list, the query carries the master id; the two rows are those of
            // TwoLines.
            Assert.Equal(2, forms.GetUserFormDetailList(Request(query: first.ToString())).DataTable.Rows.Count);

            // Starting from the second record and filtered to the "Read Co" customers, the
            // neighbour found is the first record.
            Assert.Equal(first, forms.PreviousNextDocument(Request(id: second, query: "Customer like 'Read Co%'")).Id);

            var extra = Request(table: "FJ_NOTE", id: first);
            extra.extraformname = "FrmNote";
            extra.actionid = "actNote";
            // GetExtraFormRecorID finds the note stored for this order through the note form and
            // actNote; its id then reads the note itself.
            var note = forms.GetUserFormDataList(Request(table: "FJ_NOTE", id: forms.GetExtraFormRecorID(extra).Id)).SelectItemList;
            Assert.Equal("read me", note.First(s => s.Text == "Note").Value);
            // The image field with no content reads back as an empty string.
            Assert.Equal("", note.First(s => s.Text == "Signature").Value);
            var none = forms.GetUserFormDataList(Request(table: "FJ_NOTE"));
            // With Id 0, no record is read and every field value comes back empty.
            Assert.True(none.SelectItemList.All(s => s.Value == ""), Errors(none));

            var cols = forms.GetQueryCollList(Request(query: "select Customer, OrderDate from FJ_ORDER")).DataTable;
            // Returns one row per column of the select, naming it in Text.
            Assert.Equal(new[] { "Customer", "OrderDate" }, cols.AsEnumerable().Select(r => r["Text"]));
        }

        [Fact]
        public void RemovesARecordWithItsRowsAndExtraForms()
        {
            Setup();
            var id = SaveOrder("Remove Co", r => r.ExtraFormData = new List<ExtraFormData> { Note("goes too") });
            var res = new FormsService().RemoveDataNewForm(Request(id: id));
            // A successful removal reports Id 1; the order, its detail rows and its extra note
            // must all be gone.
            Assert.True(res.Id == 1, Errors(res));
            Assert.Equal(0, Rows("FJ_ORDER", "UserTableID = " + id).Rows.Count + Rows("FJ_ORDER_DETAIL", "MasterTableID = " + id).Rows.Count + Rows("FJ_NOTE", "MasterID = " + id).Rows.Count);

            // The record's files go with it, also under a form name holding a quote.
            id = SaveOrder("Remove Co 2");
            // Stores a file directly under the form name "O'Brien", whose quote then passes
            // through the removal and file-list calls.
            new Repository<UploadFileList>(ConfigurationManager.AppSettings["connection"]).Save(new UploadFileList { ProjectID = projectId, FormName = "O'Brien", TableID = id, FileName = "a.txt", FileType = "text/plain", FileContent = new byte[0] });
            Assert.Equal(1, new FormsService().RemoveDataNewForm(Request("O'Brien", id: id)).Id);
            Assert.Empty(new FormsService().GetUserFormFileList(Request("O'Brien", id: id)).UploadFileLists);
        }

        [Fact]
        public void RunsADataQuery()
        {
            Setup();
            var id = SaveOrder("Query Co");
            // Runs the update text as given and reports 1; the stored row shows the new customer.
            Assert.Equal(1, new FormsService().SaveAndUpdateDataQuery(Request(query: "update FJ_ORDER set Customer = 'Queried Co' where UserTableID = " + id)).Id);
            Assert.Equal("Queried Co", Rows("FJ_ORDER", "UserTableID = " + id).Rows[0]["Customer"]);
        }

        [Fact]
        public void StartsAWorkFlow()
        {
            Setup();
            // wReview has option 8 and a query that selects 'Review', so a Review.repx layout is
            // placed in the project's report folder.
            var reports = Directory.CreateDirectory(Path.Combine(ConfigurationManager.AppSettings["ClientPath"], "Uploads", "ReportFiles", projectId.ToString()));
            File.WriteAllText(Path.Combine(reports.FullName, "Review.repx"), "<XtraReportsLayoutSerializer DisplayName=\"Review\" />");
            // The customer holds a quote, and wReview's query places $PCustomer inside quotes.
            var request = Request(id: SaveOrder("O'Brien"));
            // "a1" starts the first flow at wStart, the a1 step, and it runs on to wReview.
            request.proses = "a1";
            using (var sink = new SmtpSink())
            {
                Assert.Equal(1, new FormsService().StartWorkFlow(request).Id);
                // Exactly one mail, and it carries the Review report as a .csv.
                Assert.Contains("Review.csv", sink.Messages.Single());
            }
            var rpt = new Repository<OctopusWorkFlows>(ConfigurationManager.AppSettings["connection"]);
            var flows = rpt.GetAll("", "FlowProjectID = " + projectId + " and FlowDocumentID = " + request.Id).ResultList;
            // The flow rows in FlowID order: wStart, wEnd, then two rows for wReview.
            Assert.Equal(new[] { "wStart", "wEnd", "wReview", "wReview" }, flows.OrderBy(f => f.FlowID).Select(f => f.FlowItemName));

            // An approval step with no connection for its result ends there: the approval is kept.
            var check = new[] { 0, userId }.Select(u => rpt.Save(new OctopusWorkFlows { FlowProjectID = projectId, FlowFormName = "FrmOrder", FlowDocumentID = request.Id, FlowProses = "a23",
                FlowItemName = "wCheck", FlowUserID = u, FlowDateTime = DateTime.Now, FlowEndDateTime = DateTime.Now, FlowItemText = "" }).ResultInt).ToList();
            // Answers the wCheck step for the user's row (check[1]) with state 1. wCheck has no
            // outgoing connection, so both rows end with FlowState 1.
            request.proses = "a23"; request.update = true; request.updatestate = 1; request.type = check[1];
            Assert.Equal(1, new FormsService().StartWorkFlow(request).Id);
            Assert.Equal(new[] { 1, 1 }, check.Select(id => rpt.GetById("", "FlowID = " + id).ResultT.FlowState));

            var file = new UploadFileList { FileName = "terms.txt", FileType = "text/plain", FileContent = Encoding.UTF8.GetBytes("pay in 30 days") };
            // A second O'Brien order with an attached file; wMail's query attaches the files of
            // the customer's orders.
            var second = Request(id: SaveOrder("O'Brien", r => r.filelist = new List<UploadFileList> { file }));
            // "a7" starts the second flow at wAsk, which goes on to wMail and then to wCopy.
            second.proses = "a7";
            using (var sink = new SmtpSink())
            {
                Assert.Equal(1, new FormsService().StartWorkFlow(second).Id);
                var mail = sink.Messages.Single(m => m.Contains("flow@example.com"));
                Assert.Contains("filename=terms.txt", mail);
            }
            // wCopy's insert wrote a note holding the customer and this record's id as MasterID;
            // the quote is doubled in the SQL literal.
            Assert.Equal(1, Rows("FJ_NOTE", "MasterID = " + second.Id + " and Note = 'O''Brien'").Rows.Count);

            // A step condition on a grid column sums its rows, also for a decimal (money) column.
            var prices = new DataTable();
            prices.Columns.Add("Price", typeof(decimal));
            prices.Rows.Add(1.5m);
            prices.Rows.Add(2.5m);
            // Sums the Price column, 1.5 + 2.5, and returns "4" as text.
            Assert.Equal("4", FormServices.GetFlowTableValue(null, new DataTable(), prices, new OctopusWorkFlowDetail { ItemValueType = "Form", ItemValue = "Price" }, new OctopusItems { FieldUserName = "Price" }, "", "", 0));
        }

        [Fact]
        public void ListsGetsAndRemovesFiles()
        {
            Setup();
            var file = new UploadFileList { FileName = "terms.txt", FileType = "text/plain", FileContent = Encoding.UTF8.GetBytes("pay in 30 days") };
            var id = SaveOrder("File Co", r => r.filelist = new List<UploadFileList> { file });
            var forms = new FormsService();
            var listed = forms.GetUserFormFileList(Request(id: id)).UploadFileLists.Single();
            // The listed file's id reads back its content unchanged.
            Assert.Equal("pay in 30 days", Encoding.UTF8.GetString(forms.GetFileID(Request(id: listed.FileID)).UploadFileList.FileContent));
            // Removing a file returns the removed file's id in Item.
            Assert.Equal(listed.FileID, forms.RemoveFileID(Request(id: listed.FileID)).Item);
            Assert.Empty(forms.GetUserFormFileList(Request(id: id)).UploadFileLists);

            var reports = Directory.CreateDirectory(Path.Combine(ConfigurationManager.AppSettings["ClientPath"], "Uploads", "ReportFiles", projectId.ToString()));
            File.WriteAllText(Path.Combine(reports.FullName, "Order.repx"), "<report/>");
            // The report listing includes the Order.repx layout just written to the project's
            // report folder.
            Assert.Contains(forms.GetProjectReportFileList(Request()).SelectItemList, s => s.Text == "Order.repx");
        }

        [Fact]
        public void RunsAnAddInMethod()
        {
            Setup();
            // The add-in is compiled into an Addition/FormJobs folder under the base directory,
            // where GetDllList is expected to find it.
            var dll = Path.Combine(Directory.CreateDirectory(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Addition", "FormJobs")).FullName, "FormJobsAddIn.dll");
            var compiled = CodeDomProvider.CreateProvider("CSharp").CompileAssemblyFromSource(new CompilerParameters(new[] { "System.dll" }, dll),
                "using System.Collections.Generic; namespace FormJobs { public static class Lines { public static Dictionary<string, object> Echo(List<Dictionary<string, object>> p) " +
                "{ return new Dictionary<string, object> { { \"Error\", \"\" }, { \"List\", p } }; } } }");
            Assert.False(compiled.Errors.HasErrors);
            var forms = new FormsService();
            Assert.Contains(forms.GetDllList(Request()).SelectItemList, s => s.Value == dll);
            // For the DLL calls, the form name slot carries the DLL path and the table name slot
            // carries the class name.
            var request = Request(dll, "FormJobs.Lines");
            Assert.Equal("FormJobs.Lines", forms.GetDllClassList(request).SelectItemList.Single().Value);
            Assert.Equal("Echo", forms.GetDllClassMethodList(request).SelectItemList.Single().Text);
            request.proses = "Echo";
            request.parameters = new List<Dictionary<string, object>> { new Dictionary<string, object> { { "Qty", 3 } } };
            // Echo hands back the parameter list it received, so the response's Parameters hold
            // the Qty of 3 that was sent.
            Assert.Equal(3, forms.GetDllClassMethodRun(request).Parameters.Single()["Qty"]);
        }

        [Fact]
        public void RunsTheIntegrationOfARecord()
        {
            Setup();
            var id = SaveOrder("Sync Co");
            var request = Request();
            // The integration needs only the record's UserTableID and FormTypeID in the form data.
            request.formdata = new Dictionary<string, string> { { "UserTableID", id.ToString() }, { "FormTypeID", Rows("FJ_ORDER", "UserTableID = " + id).Rows[0]["FormTypeID"].ToString() } };
            Assert.False(new FormsService().RunIntegration(request).HasError);
            // The order's IntegrationID leads to the note that the integration wrote, holding the
            // customer name.
            Assert.Equal("Sync Co", Rows("FJ_NOTE", "UserTableID = " + Rows("FJ_ORDER", "UserTableID = " + id).Rows[0]["IntegrationID"]).Rows[0]["Note"]);
        }

        [Fact]
        public void UpdatesClientAndServiceFromTheManagerService()
        {
            Setup();
            // The two version files the update is expected to write, one under the client path and
            // one under the service path; they are deleted first so stale content cannot pass the
            // check.
            var targets = new[] { "ClientPath", "ServicePath" }.Select(k => Path.Combine(Directory.CreateDirectory(ConfigurationManager.AppSettings[k]).FullName, "bin", "version.txt")).ToArray();
            foreach (var t in targets) File.Delete(t);
            var listener = new HttpListener();
            // Stands in for the manager service's update endpoint at the configured ManagerService
            // address.
            listener.Prefixes.Add("http://" + ConfigurationManager.AppSettings["ManagerService"] + "/Update/");
            listener.Start();
            new Thread(() =>
            {
                try
                {
                    // SharpCompress can't write a .rar; ReaderFactory knows an archive by its content, so zips are served under those names.
                    for (var context = listener.GetContext(); ; context = listener.GetContext())
                    {
                        var zip = new MemoryStream();
                        // LeaveStreamOpen keeps the MemoryStream usable after the writer is
                        // disposed, so ToArray below gets the finished archive.
                        using (var writer = WriterFactory.Open(zip, ArchiveType.Zip, new WriterOptions(CompressionType.Deflate) { LeaveStreamOpen = true }))
                            writer.Write("bin/version.txt", new MemoryStream(Encoding.UTF8.GetBytes(context.Request.Url.AbsolutePath)));
                        context.Response.Close(zip.ToArray(), false);
                    }
                }
                catch (Exception) { } // closed
            }) { IsBackground = true }.Start();
            // The listener is closed in finally even when the assertion fails, which also stops
            // the answering thread.
            try { Assert.Equal(1, new FormsService().UpdateOctopod(Request()).Id); }
            finally { listener.Close(); }
            // The client's file must come from /Update/client.rar and the service's from
            // /Update/service.rar.
            Assert.Equal(new[] { "/Update/client.rar", "/Update/service.rar" }, targets.Select(File.ReadAllText));
        }
    }
}
