/*
 * Each test signs in its own client user and reuses one request object for all of its calls. Flags
 * such as ReportUser and onlyheader are reset after use so they do not carry into later calls on
 * that request. Tests first build what they read: tables, views, a database, a form project,
 * report fields, a file or a web API record. They then check the values and shapes answered,
 * including that quoted values pass through token substitution unchanged.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Tellera.Manager.Service.Base;
using Tellera.Manager.Service.Messages.Request;
using Tellera.Manager.Service.Models.Designer;
using Tellera.Manager.Service.Models.Document;
using Tellera.Manager.Service.ModelService;
using Tellera.Manager.Service.Services;
using TELLERA.Repository.Classes;
using Xunit;
using static Tellera.Manager.Service.Tests.TestEnvironment;

namespace Tellera.Manager.Service.Tests
{
    /// <summary>
    /// The report jobs (Reports) and the customer data API (CustomerApi), called as their clients
    /// call them, by a client user signed in to the main database. The API's REST form through the
    /// host is checked by .ci/run.
    /// </summary>
    public class ReportJobsTests
    {
        /// <summary>
        /// Reads the "connection" app setting; only the last test uses it, to save a customer
        /// record.
        /// </summary>
        private static string Main => System.Configuration.ConfigurationManager.AppSettings["connection"];

        /// <summary>
        /// Signs in a fresh client through TestEnvironment.SignInClient and wraps its ID and ticket
        /// in a request that the test then reuses and edits for every call.
        /// </summary>
        private static ReportRequest SignIn(string name)
        {
            var (id, ticket) = SignInClient(name);
            Assert.False(string.IsNullOrEmpty(ticket));
            return new ReportRequest { UserId = id, AuthTicket = ticket, lang = "en-US" };
        }

        private static void Ok(BaseResponse r) => Assert.False(r.HasError, Errors(r));

        // The report builder's path: a statement run with ReportUser, answering nothing.
        private static void Run(Reports s, ReportRequest r, string sql)
        {
            r.ReportUser = true; r.sql = sql;
            Ok(s.ReportResult(r));
            // Cleared because the caller keeps using this request, and a left-over ReportUser
            // would carry into its later calls.
            r.ReportUser = false;
        }

        [Fact]
        public void RunsQueriesAndConditions()
        {
            var r = SignIn("rpt9_query"); var s = new Reports();
            // The test expects $PActiveUser to stand for the signed-in user's ID, so exactly one
            // row comes back, holding the name used at sign-in.
            r.sql = "select UserID, UserName from OCTOPOD_CLIENT_USERS where UserID = $PActiveUser";
            var x = s.ReportResult(r); Ok(x);
            Assert.Equal("rpt9_query", x.DataTable.Rows.Cast<System.Data.DataRow>().Single()["UserName"]);
            // With onlyheader set, the answer keeps the columns but no rows: 0 rows and 2 columns,
            // UserID and UserName.
            r.onlyheader = true; x = s.ReportResult(r); Ok(x);
            Assert.Equal(0, x.DataTable.Rows.Count); Assert.Equal(2, x.DataTable.Columns.Count);
            r.onlyheader = false;

            // Each $P<key> token is filled from formdata: $PName with rpt9_query, $PNote with the
            // note and $PId with the user's ID, so the where clause matches the one signed-in row.
            r.query = "select UserName, '$PNote' as Note from OCTOPOD_CLIENT_USERS where UserName = '$PName' and UserID = $PId";
            r.formdata = new Dictionary<string, string> { { "Name", "rpt9_query" }, { "Note", "it's" }, { "Id", r.UserId.ToString() } };
            x = s.GetQueryDataDataTable(r); Ok(x);
            Assert.Equal("it's", x.DataTable.Rows[0]["Note"]);
            r.formdata["Note"] = "a 27\" screen";
            Assert.Equal("a 27\" screen", s.GetQueryDataDataTable(r).DataTable.Rows[0]["Note"]);
            // This value begins with the word return, as the scripts below do, and must still come
            // back as the same text.
            r.formdata["Note"] = "returned goods";
            Assert.Equal("returned goods", s.GetQueryDataDataTable(r).DataTable.Rows[0]["Note"]);
            // Same query as a select list; the test expects an item with the column name UserName
            // as Text and its cell as Value.
            x = s.GetQueryDataSelectList(r); Ok(x);
            Assert.Contains(x.SelectListItemEmses, i => i.Text == "UserName" && i.Value == "rpt9_query");

            // GetIfStateValue runs the script in value, where strings are written in single
            // quotes; any year after 2000 takes the first branch, so Item is select 1 without
            // quotes.
            r.value = "return DateTime.Now.Year > 2000 ? 'select 1' : 'select 2';";
            x = s.GetIfStateValue(r); Ok(x);
            Assert.Equal("select 1", x.Item);
            r.value = "return new Uri('http://erp.example/orders').Host;"; // Uri is in System.dll
            Assert.Equal("erp.example", s.GetIfStateValue(r).Item);
        }

        [Fact]
        public void BrowsesTheSchema()
        {
            var r = SignIn("rpt9_schema"); var s = new Reports();
            Run(s, r, "CREATE VIEW RPT9_VIEW AS select UserID, UserName from OCTOPOD_CLIENT_USERS");

            var x = s.TablesList(r); Ok(x);
            // Table IDs are qualified with the $PEntDb token and dbo rather than a concrete
            // database name.
            Assert.Contains(x.TableColumnLists, t => t.ID == "$PEntDb.dbo.OCTOPOD_REPORTS_FIELDS");
            x = s.ViewsList(r); Ok(x);
            Assert.Contains(x.TableColumnLists, t => t.COLUMN_NAME == "RPT9_VIEW");
            Assert.True(s.TablesCount(r).Id > 0);
            Assert.True(s.ViewsCount(r).Id > 0);
            r.tablename = "OCTOPOD_REPORTS_FIELDS";
            x = s.TableColList(r); Ok(x);
            Assert.Contains(x.TableColumnLists, c => c.COLUMN_NAME == "FiledType" && c.DATA_TYPE == "int");
            Assert.Equal("TELLERA_OCTOPOD", s.GetIntegrationDbName(r).Item);

            // Another database, named with a quote.
            Run(s, r, "CREATE DATABASE [RPT9_O'Brien]");
            Run(s, r, "CREATE TABLE [RPT9_O'Brien].dbo.RPT9_OTHER (ID int)");
            // With EntDb set to that name, TablesList reads the new database, which holds exactly
            // one table, so Single() finds RPT9_OTHER; EntDb stays set for the rest of the test.
            r.EntDb = "RPT9_O'Brien";
            x = s.TablesList(r); Ok(x);
            Assert.Equal("RPT9_OTHER", x.TableColumnLists.Single().COLUMN_NAME);
        }

        [Fact]
        public void FormsReportData()
        {
            var r = SignIn("rpt9_form"); var s = new Reports();
            Run(s, r, "CREATE TABLE RPT9_ORDERS (UserTableID int, Customer nvarchar(50))");
            Run(s, r, "CREATE TABLE RPT9_ORDERS_DETAIL (UserDetailTableID int, MasterTableID int, LineNumber int, Qty int)");
            Run(s, r, "insert into RPT9_ORDERS values (5, 'Acme')");
            Run(s, r, "insert into RPT9_ORDERS_DETAIL values (1, 5, 1, 3)");
            // A project with one visible form, Orders, bound to RPT9_ORDERS; every other list is
            // given empty rather than null.
            var project = new OctopusProject
            {
                ProjectName = "rpt9", ProjectWorkFlowHtml = "", IntegrationDbName = "",
                Forms = new List<OctopusForms> { new OctopusForms { Name = "Orders", DisplayName = "Orders", TableName = "RPT9_ORDERS", Visible = true } },
                Tabs = new List<OctopusTabs>(), Items = new List<OctopusItems>(), Actions = new List<OctopusActions>(), WorkFlow = new List<OctopusWorkFlow>(),
                WorkFlowConnects = new List<OctopusWorkFlowConnection>(), FormAuthoritys = new List<OctopusFormAuthoritys>(), FormIndex = new List<OctopusFormIndex>(), GridColList = new List<TemplateDetailList>()
            };
            var saved = new DesignerService().SaveProject(new DesignerRequest { UserId = r.UserId, AuthTicket = r.AuthTicket, lang = "en-US", Project = project });
            Ok(saved);

            // ProjeID comes from the saved project, FormID names its form, and Id 5 picks the
            // master row whose UserTableID is 5.
            r.ProjeID = saved.Id; r.FormID = "Orders"; r.Id = 5;
            var x = s.GetFormReportsColumns(r); Ok(x);
            Assert.Equal("Acme", x.DataTable.Rows.Cast<System.Data.DataRow>().Single()["Customer"]);
            // Expects exactly one detail row, the one with MasterTableID 5 and Qty 3;
            // Convert.ToInt32 compares it whatever numeric type the cell holds.
            x = s.GetFormDetailReportsColumns(r); Ok(x);
            Assert.Equal(3, Convert.ToInt32(x.DataTable.Rows.Cast<System.Data.DataRow>().Single()["Qty"]));

            r.ReportFields = new ReportFields { FieldProjectID = saved.Id, FieldFormID = "Orders", FieldName = "Lines", FiledType = 1, FieldQuery = "return 'select Qty from RPT9_ORDERS_DETAIL';" };
            Ok(s.SaveAndUpdateData(r));
            x = s.GetReportsUserColumns(r); Ok(x);
            var field = x.ReportFields.Single();
            r.type = 1;
            // With type 1 each field's rows land in a DataSet table named Table_ plus its FID, so
            // an FID of 7 would give Table_7; here it holds Qty 3 from the script's select.
            x = s.GetReportsUserColumnsAndData(r); Ok(x);
            Assert.Equal(3, Convert.ToInt32(x.DataSet.Tables["Table_" + field.FID].Rows[0]["Qty"]));

            field.FieldQuery = "select Customer from RPT9_ORDERS where Customer = '$PCustomer'";
            r.fields = new List<ReportFields> { field }; r.cols = new List<string> { "Customer" };
            r.datarow = new Dictionary<string, string> { { "Customer", "Acme" } };
            x = s.GetReportsUserData(r); Ok(x);
            Assert.Equal("Acme", x.DataSet.Tables[0].Rows[0][0]);
            // A row value starting with return, placed into a literal, must come back as the same
            // text.
            field.FieldQuery = "select '$PCustomer' as Customer"; r.datarow["Customer"] = "returned goods";
            Assert.Equal("returned goods", s.GetReportsUserData(r).DataSet.Tables[0].Rows[0][0]);
        }

        [Fact]
        public void KeepsReportFields()
        {
            var r = SignIn("rpt9_fields"); var s = new Reports();
            r.ReportFields = new ReportFields { FieldProjectID = 90904, FieldFormID = "F1", FieldName = "Total", FiledType = 1, FieldQuery = "select 1" };
            var x = s.SaveAndUpdateData(r); Ok(x);
            var fid = x.Id; Assert.True(fid > 0);

            r.Id = fid;
            // The field can be found by ID, by project, form and name, and through
            // ReportFieldControl, which the test expects to answer the same FID.
            Assert.Equal("Total", s.ReportFieldID(r).ReportField.FieldName);
            r.ProjeID = 90904; r.FormID = "F1"; r.FieldName = "Total";
            Assert.Single(s.ReportFieldList(r).ReportFields);
            Assert.Equal(fid, s.ReportFieldControl(r).ReportField.FID);

            r.ReportFields.FID = fid; r.ReportFields.FieldName = "Sum";
            x = s.SaveAndUpdateData(r); Ok(x);
            Assert.Equal(fid, x.Id);
            Assert.Equal("Sum", s.ReportFieldID(r).ReportField.FieldName);

            // After removal ReportFieldID still answers an object, but its FID is null, so a check
            // for a removed field looks at FID rather than at null.
            x = s.ReportFieldRemove(r); Ok(x);
            Assert.True(x.HasResult);
            Assert.Null(s.ReportFieldID(r).ReportField.FID);
        }

        [Fact]
        public void ListsReportFiles()
        {
            var r = SignIn("rpt9_files");
            // The folder under Uploads/ReportFiles is named by the same number as r.Id; the listed
            // name is expected without the .repx extension.
            var folder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Uploads", "ReportFiles", "90905");
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, "Sales.repx"), "<XtraReportsLayoutSerializer />");
            r.Id = 90905;
            var x = new Reports().ReportFileList(r); Ok(x);
            Assert.Equal("Sales", x.FileLists.Single().Name);
        }

        [Fact]
        public void AMistakenQueryIsReportedAndLogged()
        {
            var r = SignIn("rpt9_errors"); var s = new Reports();
            r.query = "";
            Assert.Equal("Empty Query", s.GetQueryDataDataTable(r).MessageList.Single().Message);

            r.sql = "select * from RPT9_NO_SUCH_TABLE";
            // A statement on a missing table fails, and the failure is then expected in the
            // last-error list under this user's ID, with the table name in its message.
            var x = s.ReportResult(r);
            Assert.True(x.HasError);
            x = s.GetLastErrorList(r); Ok(x);
            Assert.Contains(x.LastErrorList, e => e.KullaniciID == r.UserId && e.HataMesaji.Contains("RPT9_NO_SUCH_TABLE"));
        }

        [Fact]
        public void ImportsCsvIntoATempTable()
        {
            var r = SignIn("rpt9_csv");
            // The doubled backslash leaves a backslash and n in the string, which JSON decoding
            // turns into line breaks: a header line and two data lines.
            r.sql = "\"Name;City\\nAda;London\\nO'Neil;Cork\\n\"";   // JSON text, as the client sends it
            r.value = ";"; r.Id = 1;                                  // separator; skip the header line
            // After the header is skipped, Ada;London and O'Neil;Cork become two rows split into
            // Col1 and Col2; read back by ID, Rows[1] is expected to be the O'Neil line with its
            // quote intact.
            r.query = "select Col1, Col2 from #OCTOPOD_CSV_TABLE order by ID";
            var x = new Reports().CreateTempTable(r); Ok(x);
            Assert.Equal(2, x.DataTable.Rows.Count);
            Assert.Equal("O'Neil", x.DataTable.Rows[1]["Col1"]);
            Assert.Equal("Cork", x.DataTable.Rows[1]["Col2"]);
        }

        [Fact]
        public void CustomerApiAnswersOnlyItsAuthorizedUsers()
        {
            // A second client exists only to be refused; AuthorizedUsers holds 0 and the owner's
            // ID, but not the other client's.
            var r = SignIn("api9_owner"); NewClient("api9_other");
            var saved = new UserService().SaveWebApi(new UserRequest
            {
                UserId = r.UserId, AuthTicket = r.AuthTicket, lang = "en-US",
                WebApi = new OctopodWebApi { ApiName = "api9", AuthorizedUsers = "0," + r.UserId, Params = "", UserName = "", UserPsw = "", Query = "select UserName, '$Param[0]' as P from OCTOPOD_CLIENT_USERS where UserName like '%$Param[1]%'" }
            });
            Ok(saved);

            var api = new CustomerApi();
            // Parameters fill $Param[0] and $Param[1] in order: p1 becomes column P, and 9_own
            // inside like '%9_own%' matches api9_owner.
            var d = api.GetDataDataTable("api9_owner", "pw", saved.Id, new List<string> { "p1", "9_own" });
            Assert.False(d.HasError);
            Assert.Equal("p1", d.ResultData.Rows[0]["P"]);
            Assert.Equal("p1", (string)api.GetDataXml("api9_owner", "pw", saved.Id, new List<string> { "p1", "9_own" }).Element("Octopod").Element("P"));
            Assert.Equal("O'Brien", api.GetDataDataTable("api9_owner", "pw", saved.Id, new List<string> { "O'Brien", "9_own" }).ResultData.Rows[0]["P"]);
            Assert.Equal("Yetkisiz Kullanıcı.", api.GetDataDataTable("api9_other", "pw", saved.Id).MessageList.Single().Message);
            Assert.Equal("Yetkisiz Kullanıcı.", (string)api.GetDataXml("api9_other", "pw", saved.Id).Element("octopod").Element("error"));
            Assert.Equal("Octopod", api.Data());
        }

        [Fact]
        public void CustomerApiReadsTheCustomersOwnDatabase()
        {
            TestEnvironment.Start();
            // A customer whose data lives in its own database (CustomerConnectType 0); CustomerType is another matter.
            var customer = new OctopusCustomers { CustomerName = "api9", CustomerType = 1, CustomerConnectType = 0, CustomerConnectUrl = "API9", CustomerSqlUserName = "api9", CustomerSqlUserPsw = "api9", CustomerAuthority = new byte[0] };
            // ResultInt is the customer's new ID, passed last to the API call below.
            var customerId = new Repository<OctopusCustomers>(Main).Save(customer).ResultInt;
            Tools.GetUserDbControl("API9");
            var db = "data source=TestData;database=TELLERA_OCTOPOD_API9";
            var user = NewClient("api9_customer", db);
            var apiId = new Repository<OctopodWebApi>(db).Save(new OctopodWebApi { ApiName = "c", AuthorizedUsers = user.ToString(), Params = "", UserName = "", UserPsw = "", Query = "select UserName from OCTOPOD_CLIENT_USERS", CreateDate = DateTime.Now, UpdateDate = DateTime.Now }).ResultInt;

            // No parameters; the customer ID makes the call look for the API record and its data
            // in that customer's database, TELLERA_OCTOPOD_API9.
            var d = new CustomerApi().GetDataDataTable("api9_customer", "pw", apiId, null, customerId);
            Assert.False(d.HasError, string.Join(";", d.MessageList.ConvertAll(m => m.Message)));
            Assert.Equal("api9_customer", d.ResultData.Rows[0]["UserName"]);
        }
    }
}
