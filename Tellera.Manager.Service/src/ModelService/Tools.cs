/*
 * Builds per-request connection strings and database names, writes error rows through the
 * repository, and loads customer and project records from the database. GetProjectID is the main
 * path: it reads the project row, passes ProjectData through Decompress, deserializes it into an
 * OctopusProjectDetail, and then, for the given user, calls UpdateItemAuthority for each form,
 * sets button-driven widths, optionally appends Iskonto/Masraf grid columns, and sets per-item
 * action flags and defaults. The loaders log failures with LogYaz and swallow them, so callers get
 * an empty or partly filled model rather than an exception.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization.Formatters;
using System.Runtime.Serialization.Formatters.Binary;
using System.Web;

namespace Tellera.Manager.Service.ModelService
{
    public partial class Tools
    {
        /// <summary>
        /// Returns the assembly that holds this code; GetUserDbControl passes it to
        /// DbTools.ControlAndCreateDb together with the Designer models namespace.
        /// </summary>
        public static Assembly GetAsmlist()
        {
            return System.Reflection.Assembly.GetExecutingAssembly();
        }

        /// <summary>
        /// Writes one HATA_GUNLUGU row using the repository library's HataGunluguRpt type, not the
        /// Designer model of the same name. Exceptions from creating the repository or saving are
        /// swallowed, so a call made from a catch block raises no second exception from the save.
        /// </summary>
        public static void LogYaz(string mesaj, string connectionstring, int userid)
        {
            TELLERA.Repository.Classes.HataGunluguRpt hatalog = new TELLERA.Repository.Classes.HataGunluguRpt();
            hatalog.TarihSaat = DateTime.Now;
            hatalog.KullaniciID = userid;
            // The "Repository" tag separates these rows from the "Octopod Job" rows written by
            // LogYazJob.
            hatalog.Service = "Repository";
            hatalog.HataMesaji = mesaj;
            try
            {
                TELLERA.Repository.Classes.Repository<TELLERA.Repository.Classes.HataGunluguRpt> loghata = new TELLERA.Repository.Classes.Repository<TELLERA.Repository.Classes.HataGunluguRpt>(connectionstring, TELLERA.Repository.Classes.DbProvider.ProviderType.SqlServer);
                loghata.Save(hatalog, true, false, "");
            }
            catch
            {
            }
        }

        /// <summary>
        /// Same as LogYaz, but for code that runs without a request user: the user id is fixed at 1
        /// and the service tag is "Octopod Job".
        /// </summary>
        public static void LogYazJob(string mesaj, string connectionstring)
        {
            TELLERA.Repository.Classes.HataGunluguRpt hatalog = new TELLERA.Repository.Classes.HataGunluguRpt();
            hatalog.TarihSaat = DateTime.Now;
            hatalog.KullaniciID = 1;
            hatalog.Service = "Octopod Job";
            hatalog.HataMesaji = mesaj;
            try
            {
                TELLERA.Repository.Classes.Repository<TELLERA.Repository.Classes.HataGunluguRpt> loghata = new TELLERA.Repository.Classes.Repository<TELLERA.Repository.Classes.HataGunluguRpt>(connectionstring, TELLERA.Repository.Classes.DbProvider.ProviderType.SqlServer);
                loghata.Save(hatalog, true, false, "");
            }
            catch
            {
            }
        }

        /// <summary>
        /// Starts from the configured "connection" value and can replace it twice. Trace: with
        /// TestDb true, CustomerID 5, CustomerType 0, CustomerUrl "acme" and reportuser false, the
        /// result targets database TELLERA_OCTOPOD_acme_TEST with uid CustomerSqlUser. When
        /// reportuser is true, the report login name and password are each taken from settings only
        /// if that setting is non-empty, so each falls back to the customer value on its own.
        /// </summary>
        public static string GetConnectionString(Tellera.Manager.Service.Base.BaseRequest request, bool reportuser=false)
        {
            string connection = System.Configuration.ConfigurationManager.AppSettings["connection"];
            string ReportBuilderName = System.Configuration.ConfigurationManager.AppSettings["ReportBuilderName"] ?? "";
            string ReportBuilderPsw = System.Configuration.ConfigurationManager.AppSettings["ReportBuilderPsw"] ?? "";
            // A test request first points at the shared TELLERA_OCTOPOD_TEST database with the
            // server login from the configured string.
            if (request.TestDb == true)
            {
                SqlConnectionStringBuilder cnstrbuilder = new SqlConnectionStringBuilder(connection);
                string customerSqlUser = reportuser && ReportBuilderName != "" ? ReportBuilderName : request.CustomerSqlUser;
                string customerSqlUserPsw = reportuser && ReportBuilderPsw != "" ? ReportBuilderPsw : request.CustomerSqlUserPsw;
                // The string is built as raw text rather than through the builder, so other
                // settings in the configured string are not carried over; pooling is off and the
                // connect timeout is 100000 seconds.
                connection = "data source=" + cnstrbuilder.DataSource + ";database=TELLERA_OCTOPOD_TEST;uid=" + cnstrbuilder.UserID + ";password=" + cnstrbuilder.Password + ";Connect Timeout=100000;pooling=false";
            }
            try
            {
                // Only customer type 0 with a non-empty url gets its own database; every other
                // request keeps the connection chosen above.
                if (request.CustomerID > 0)
                {
                    if (request.CustomerType == 0 && !string.IsNullOrEmpty(request.CustomerUrl))
                    {
                        SqlConnectionStringBuilder cnstrbuilder = new SqlConnectionStringBuilder(connection);
                        string database = "TELLERA_OCTOPOD_" + request.CustomerUrl + (request.TestDb == true ? "_TEST" : "");
                        string customerSqlUser = reportuser && ReportBuilderName != "" ? ReportBuilderName : request.CustomerSqlUser;
                        string customerSqlUserPsw = reportuser && ReportBuilderPsw != "" ? ReportBuilderPsw : request.CustomerSqlUserPsw;
                        connection = "data source=" + cnstrbuilder.DataSource + ";database=" + database + ";uid=" + customerSqlUser + ";password=" + customerSqlUserPsw + ";Connect Timeout=100000;pooling=false";

                    }
                }
            }
            catch (Exception)
            {

            }
            // If anything in the try throws, the exception is swallowed and the connection built
            // before it is returned.
            return connection;
        }

        /// <summary>
        /// Uses the same naming rule as GetConnectionString but never adds "_TEST", so for a test
        /// request the name differs from the database actually connected to. Example: url "acme"
        /// gives TELLERA_OCTOPOD_acme; no url, type other than 0 or CustomerID 0 gives
        /// TELLERA_OCTOPOD.
        /// </summary>
        public static string GetConnectionDbName(Tellera.Manager.Service.Base.BaseRequest request)
        {
            string database = "TELLERA_OCTOPOD";
            try
            {
                if (request.CustomerID > 0)
                {
                    if (request.CustomerType == 0 && !string.IsNullOrEmpty(request.CustomerUrl))
                    {
                        database = "TELLERA_OCTOPOD_" + request.CustomerUrl;
                    }
                }
            }
            catch (Exception)
            {

            }
            return database;
        }

        /// <summary>
        /// Always reads from the configured main database, not a customer database. On any
        /// exception it logs to that same database and returns a new, empty OctopusCustomers.
        /// </summary>
        public static Tellera.Manager.Service.Models.Designer.OctopusCustomers GetCustomerID(int customerid, int userid)
        {
            string connection = System.Configuration.ConfigurationManager.AppSettings["connection"];
            try
            {
                TELLERA.Repository.Classes.Repository<Tellera.Manager.Service.Models.Designer.OctopusCustomers> repo = new TELLERA.Repository.Classes.Repository<Tellera.Manager.Service.Models.Designer.OctopusCustomers>(connection, TELLERA.Repository.Classes.DbProvider.ProviderType.SqlServer);
                Tellera.Manager.Service.Models.Designer.OctopusCustomers obj = repo.GetById("", "CustomerID = " + customerid, 0, true).ResultT;
                // CustomerAuthoritySet is set to an empty instance first, so it is non-null even
                // when the stored blob is empty.
                if (obj.CustomerID > 0)
                {
                    obj.CustomerAuthoritySet = new Tellera.Manager.Service.Models.Designer.OctopusCustomerAuthority();
                    // If CustomerAuthority is null, reading Length throws; the catch then logs it
                    // and the empty customer is returned.
                    if (obj.CustomerAuthority.Length > 0)
                    {
                        using (var streamObj = new MemoryStream(obj.CustomerAuthority))
                        {
                            var binaryFormatter = new BinaryFormatter();
                            {
                                // Resolution of the type names stored in the blob goes through the
                                // custom binder, and the Simple style does not demand an exact
                                // assembly version.
                                binaryFormatter.AssemblyFormat = FormatterAssemblyStyle.Simple;
                                binaryFormatter.Binder = new PreMergeToMergedDeserializationBinder();
                                obj.CustomerAuthoritySet = (Tellera.Manager.Service.Models.Designer.OctopusCustomerAuthority)binaryFormatter.Deserialize(streamObj);
                            };
                        };

                    }
                }
                return obj;
            }
            catch (Exception ex)
            {
                LogYaz(ex.Message, connection, userid);
                return new Tellera.Manager.Service.Models.Designer.OctopusCustomers();
            }
        }

        /// <summary>
        /// Loads the project from the given connection and prepares its detail for one user. Any
        /// exception is logged and the model is returned as far as it got: a new empty project if
        /// the read failed, or the loaded row without Detail if a later step failed.
        /// </summary>
        public static Tellera.Manager.Service.Models.Designer.OctopusProject GetProjectID(int projectid, bool isk, int userid, string connection)
        {
            Tellera.Manager.Service.Models.Designer.OctopusProject mdl = new Tellera.Manager.Service.Models.Designer.OctopusProject();
            try
            {
                TELLERA.Repository.Classes.Repository<Tellera.Manager.Service.Models.Designer.OctopusProject> repo = new TELLERA.Repository.Classes.Repository<Tellera.Manager.Service.Models.Designer.OctopusProject>(connection, TELLERA.Repository.Classes.DbProvider.ProviderType.SqlServer);
                mdl = repo.GetById("", "ProjectID = " + projectid, 0, true).ResultT;
                Tellera.Manager.Service.Models.Designer.OctopusProjectDetail detail = new Tellera.Manager.Service.Models.Designer.OctopusProjectDetail()
                {
                    WorkFlow = new List<Tellera.Manager.Service.Models.Designer.OctopusWorkFlow>(),
                    WorkFlowConnects = new List<Tellera.Manager.Service.Models.Designer.OctopusWorkFlowConnection>(),
                    Forms = new List<Tellera.Manager.Service.Models.Designer.OctopusForms>(),
                    Tabs = new List<Tellera.Manager.Service.Models.Designer.OctopusTabs>(),
                    Items = new List<Tellera.Manager.Service.Models.Designer.OctopusItems>(),
                    Actions = new List<Tellera.Manager.Service.Models.Designer.OctopusActions>(),
                    GridColList = new List<Tellera.Manager.Service.Models.Document.TemplateDetailList>(),
                    FormAuthoritys = new List<Tellera.Manager.Service.Models.Designer.OctopusFormAuthoritys>(),
                    FormIndex = new List<Tellera.Manager.Service.Models.Designer.OctopusFormIndex>(),
                    IntegrationDbName = ""
                };
                // ProjectData is replaced in place, so the returned model carries the decompressed
                // bytes.
                mdl.ProjectData = Decompress(mdl.ProjectData);
                using (var streamObj = new MemoryStream(mdl.ProjectData))
                {
                    var binaryFormatter = new BinaryFormatter()
                    {
                        AssemblyFormat = FormatterAssemblyStyle.Simple,
                        Binder = new PreMergeToMergedDeserializationBinder()
                    };
                    detail = (Tellera.Manager.Service.Models.Designer.OctopusProjectDetail)binaryFormatter.Deserialize(streamObj);
                };
                // Copied up so callers can read the integration database name from the project
                // itself.
                mdl.IntegrationDbName = detail.IntegrationDbName;
                int gridwidth;
                // Forms are processed in list order, and each call to UpdateItemAuthority changes
                // only the items of that form.
                foreach (Tellera.Manager.Service.Models.Designer.OctopusForms item in detail.Forms)
                {
                    item.HtmlCode = HttpUtility.HtmlDecode(item.HtmlCode);
                    UpdateItemAuthority(detail, item.Name, userid);
                    // A form with none of the eight button flags set is hidden.
                    if (!item.FormSave && !item.FormNew && !item.FormDelete && !item.FormForm && !item.FormPrint && !item.FormAfter && !item.FormBefore && !item.FormAktion)
                        item.Visible = false;
                    // Each of the first seven flags adds 75 and FormAktion adds 120. Example:
                    // Save, New, Delete and Aktion give 345; a ContainerWidth of 300 becomes 445,
                    // while a width of 345 or more stays unchanged.
                    gridwidth = 0;
                    if (item.FormSave)
                        gridwidth += 75;
                    if (item.FormNew)
                        gridwidth += 75;
                    if (item.FormDelete)
                        gridwidth += 75;
                    if (item.FormForm)
                        gridwidth += 75;
                    if (item.FormPrint)
                        gridwidth += 75;
                    if (item.FormAfter)
                        gridwidth += 75;
                    if (item.FormBefore)
                        gridwidth += 75;
                    if (item.FormAktion)
                        gridwidth += 120;
                    if (item.ContainerWidth < gridwidth)
                        item.ContainerWidth = gridwidth + 100;

                    // The first item of the form in list order supplies FormMasterGrid; a form
                    // with no items gets a new OctopusItems default.
                    Tellera.Manager.Service.Models.Designer.OctopusItems firstItem = detail.Items.Where(x => x.FormID == item.Name).FirstOrDefault() ?? new Tellera.Manager.Service.Models.Designer.OctopusItems();
                    item.FormMasterGrid = firstItem.GridMaster;


                    // For every MasterDetail item on the form, pairs of columns are appended to
                    // the detail-wide GridColList, tied to the grid by FieldID.
                    if (isk)
                    {
                        IEnumerable<Tellera.Manager.Service.Models.Designer.OctopusItems> grid = detail.Items.Where(x => x.FormID == item.Name && x.FieldType == (int)Tellera.Manager.Service.Models.FormItemType.MasterDetail);
                        foreach (Tellera.Manager.Service.Models.Designer.OctopusItems row in grid)
                        {
                            if (row.FieldType == (int)Tellera.Manager.Service.Models.FormItemType.MasterDetail)
                            {
                                // The counts come from the grid item's FieldTableWidth (Iskonto)
                                // and FieldFontSize (Masraf). Example with count 2: Iskonto1 order
                                // 1000, Iskonto2 order 1001, Iskonto1_Type 2000, Iskonto2_Type
                                // 2001; the offset ranges keep value columns before type columns
                                // while counts stay under 1000.
                                for (int i = 0; (i < row.FieldTableWidth); i++)
                                {
                                    detail.GridColList.Add(new Tellera.Manager.Service.Models.Document.TemplateDetailList
                                    {
                                        ColumnName = "Iskonto" + (i + 1),
                                        ColumnDefaultValue = "0",
                                        FieldID = row.FieldName,
                                        ColumnCalculate = "",
                                        ColumnType = 14,
                                        ColumnOrderNo = (i + 1000)
                                    });
                                    detail.GridColList.Add(new Tellera.Manager.Service.Models.Document.TemplateDetailList
                                    {
                                        ColumnName = "Iskonto" + (i + 1) + "_Type",
                                        ColumnDefaultValue = "1",
                                        FieldID = row.FieldName,
                                        ColumnCalculate = "",
                                        ColumnType = 15,
                                        ColumnOrderNo = (i + 2000)
                                    });
                                }

                                for (int i = 0; (i < row.FieldFontSize); i++)
                                {
                                    detail.GridColList.Add(new Tellera.Manager.Service.Models.Document.TemplateDetailList
                                    {
                                        ColumnName = "Masraf" + (i + 1),
                                        ColumnDefaultValue = "0",
                                        FieldID = row.FieldName,
                                        ColumnCalculate = "",
                                        ColumnType = 17,
                                        ColumnOrderNo = (i + 3000)
                                    });
                                    detail.GridColList.Add(new Tellera.Manager.Service.Models.Document.TemplateDetailList
                                    {
                                        ColumnName = "Masraf" + (i + 1) + "_Type",
                                        ColumnDefaultValue = "1",
                                        FieldID = row.FieldName,
                                        ColumnCalculate = "",
                                        ColumnType = 18,
                                        ColumnOrderNo = (i + 4000)
                                    });
                                }
                            }
                        }
                    }

                }

                // Runs after every form, so it sees the authority results. Actions are matched by
                // field name only, without form id, so an action with the same item name on
                // another form also sets these flags.
                foreach (Tellera.Manager.Service.Models.Designer.OctopusItems item in detail.Items)
                {
                    Tellera.Manager.Service.Models.Designer.OctopusActions act = detail.Actions.Where(x => x.ItemName == item.FieldName).FirstOrDefault();
                    item.HaveAction = (act != null);

                    Tellera.Manager.Service.Models.Designer.OctopusActions actenter = detail.Actions.Where(x => x.ItemName == item.FieldName && x.ButtonShortCutKey == "Enter").FirstOrDefault();
                    item.HaveActionEnter = (actenter != null);

                    Tellera.Manager.Service.Models.Designer.OctopusActions actf10 = detail.Actions.Where(x => x.ItemName == item.FieldName && x.ButtonShortCutKey == "F10").FirstOrDefault();
                    item.HaveActionF10 = (actf10 != null);

                    // Only the exact, case-sensitive text "$PActiveUser" is replaced by the
                    // current user id as text.
                    string defaultValue = item.FieldDefaultValue ?? "";
                    if (defaultValue.Equals("$PActiveUser"))
                        item.FieldDefaultValue = userid.ToString();

                    // For type 3 items an empty format gives 2 decimals, "n2" turns 0 decimals
                    // into 2, and any other format keeps Decimal as stored.
                    if (item.FieldType == 3)
                    {
                        if (string.IsNullOrEmpty(item.FieldFormat))
                        {
                            item.Decimal = 2;
                        }
                        else if (item.FieldFormat == "n2")
                        {
                            item.Decimal = item.Decimal == 0 ? 2 : item.Decimal;
                        }
                    }

                }


                foreach (Tellera.Manager.Service.Models.Designer.OctopusWorkFlow workitem in detail.WorkFlow)
                {
                    if (workitem.FieldTypeOption == null)
                        workitem.FieldTypeOption = "";
                };

                // Null ProjectWorkFlow bytes give an empty string; otherwise the bytes are read as
                // UTF-8 and then HTML-decoded.
                mdl.ProjectWorkFlowHtml = mdl.ProjectWorkFlow == null ? "" : System.Text.Encoding.UTF8.GetString(mdl.ProjectWorkFlow);
                if (!string.IsNullOrEmpty(mdl.ProjectWorkFlowHtml))
                    mdl.ProjectWorkFlowHtml = HttpUtility.HtmlDecode(mdl.ProjectWorkFlowHtml);
                // Detail is attached only here, so an exception anywhere above leaves it
                // unassigned on the returned model.
                mdl.Detail = detail;
            }
            catch (Exception ex)
            {
                LogYaz(ex.Message, connection, userid);
            }
            return mdl;
        }

        /// <summary>
        /// Returns the raw project row with ProjectData neither decompressed nor deserialized; on
        /// an exception it logs and returns a new empty project.
        /// </summary>
        public static Tellera.Manager.Service.Models.Designer.OctopusProject GetProjectIDByte(int projectid, bool isk, int userid, string connection)
        {
            Tellera.Manager.Service.Models.Designer.OctopusProject mdl = new Tellera.Manager.Service.Models.Designer.OctopusProject();
            try
            {
                TELLERA.Repository.Classes.Repository<Tellera.Manager.Service.Models.Designer.OctopusProject> repo = new TELLERA.Repository.Classes.Repository<Tellera.Manager.Service.Models.Designer.OctopusProject>(connection, TELLERA.Repository.Classes.DbProvider.ProviderType.SqlServer);
                mdl = repo.GetById("", "ProjectID = " + projectid, 0, true).ResultT;

            }
            catch (Exception ex)
            {
                LogYaz(ex.Message, connection, userid);
            }
            return mdl;
        }

        /// <summary>
        /// Works in place on the items of one form: all are locked first, then rules, group boxes
        /// (FieldType 21) and matching actions unlock them, and visibility rules hide items and can
        /// shift later ones up. Items are processed in list order, and a group changes items after
        /// it as well as before it.
        /// </summary>
        public static void UpdateItemAuthority(Tellera.Manager.Service.Models.Designer.OctopusProjectDetail detail, string formname, int userid)
        {
            foreach (Tellera.Manager.Service.Models.Designer.OctopusItems item in detail.Items.Where(x => x.FormID == formname))
            {
                item.FieldReadOnly = true;
            }

            foreach (Tellera.Manager.Service.Models.Designer.OctopusItems item in detail.Items.Where(x => x.FormID == formname))
            {
                // Every item was just locked, so this only skips items an earlier group in the
                // list already unlocked; those skip their own rules.
                if (item.FieldReadOnly && detail.FormAuthoritys != null)
                {
                    IEnumerable<Tellera.Manager.Service.Models.Designer.OctopusFormAuthoritys> items = detail.FormAuthoritys.Where(x => x.FormID == item.FormID && x.AuthorityItems == item.FieldName);
                    if (items.Any())
                    {
                        foreach (Tellera.Manager.Service.Models.Designer.OctopusFormAuthoritys itemau in items)
                        {
                            // Type 3 makes the item editable for everyone, type 2 locks it only
                            // for listed users, type 1 unlocks it only for listed users; other
                            // values change nothing and the last matching rule wins. Users are
                            // matched as exact comma-separated text, so "4, 7" does not match user
                            // 7, while "4,7" with type 1 unlocks it for user 7.
                            if (itemau.AuthorityUsersType == 3)
                                item.FieldReadOnly = false;
                            else if (itemau.AuthorityUsersType == 2)
                            {
                                item.FieldReadOnly = itemau.AuthorityUsers.Split(',').Contains(userid.ToString());
                            }
                            else if (itemau.AuthorityUsersType == 1)
                            {
                                item.FieldReadOnly = !itemau.AuthorityUsers.Split(',').Contains(userid.ToString());
                            }
                        }
                    }

                    // An item counts as inside the group when its left is greater than the group's
                    // left, its top lies strictly between the group's top and top plus height, and
                    // its right edge is less than the group's. Example: group Left 10, Top 20,
                    // Width 200, Height 100 contains an item at Left 30, Top 50, Width 100.
                    if (item.FieldType == 21)
                    {
                        if (!item.FieldReadOnly)
                        {
                            double groupmaxtop = item.FieldTop + item.FieldHeight;
                            foreach (Tellera.Manager.Service.Models.Designer.OctopusItems itg in detail.Items.Where(x => x.FormID == formname))
                            {
                                if (itg.FieldLeft > item.FieldLeft && itg.FieldTop < groupmaxtop && itg.FieldTop > item.FieldTop)
                                {
                                    if (itg.FieldLeft + itg.FieldWidth < item.FieldLeft + item.FieldWidth)
                                        itg.FieldReadOnly = false;
                                }
                            }
                        }

                        // A group with FieldRight above 0 sets FieldRight to 1 on every item
                        // inside it, whether or not the group is locked.
                        if (item.FieldRight > 0)
                        {
                            double groupmaxtop = item.FieldTop + item.FieldHeight;
                            foreach (Tellera.Manager.Service.Models.Designer.OctopusItems itg in detail.Items.Where(x => x.FormID == formname))
                            {
                                if (itg.FieldLeft > item.FieldLeft && itg.FieldTop < groupmaxtop && itg.FieldTop > item.FieldTop)
                                {
                                    if (itg.FieldLeft + itg.FieldWidth < item.FieldLeft + item.FieldWidth)
                                        itg.FieldRight = 1;
                                }
                            }
                        }
                    }

                }

                // An action matching form, field name, a shortcut key equal to the item's
                // AutoNumberPrefix and all four SerialNo values, with null read as empty text,
                // unlocks a still-locked item.
                Tellera.Manager.Service.Models.Designer.OctopusActions act = detail.Actions.Where(x => x.FormID == item.FormID && x.ItemName == item.FieldName && x.ButtonShortCutKey == (item.AutoNumberPrefix ?? "") && (x.SerialNoSerialNumber ?? "") == (item.SerialNoSerialNumber ?? "") && (x.SerialNoColumnName ?? "") == (item.SerialNoColumnName ?? "") && (x.SerialNoColumnType ?? "") == (item.SerialNoColumnType ?? "") && (x.SerialNoCalc ?? "") == (item.SerialNoCalc ?? "")).FirstOrDefault();
                if (item.FieldReadOnly)
                    item.FieldReadOnly = (act == null);

                // Items already hidden, by design or by an earlier hidden group, skip the rules
                // and stay hidden. Type 3 hides the item for everyone, type 2 shows it only to
                // listed users, type 1 hides it from listed users.
                if (item.FieldVisible && detail.FormAuthoritys != null)
                {
                    IEnumerable<Tellera.Manager.Service.Models.Designer.OctopusFormAuthoritys> items = detail.FormAuthoritys.Where(x => x.FormID == item.FormID && x.AuthorityItems == item.FieldName);
                    if (items.Any())
                    {
                        foreach (Tellera.Manager.Service.Models.Designer.OctopusFormAuthoritys itemau in items)
                        {
                            if (itemau.AuthorityUsersType == 3)
                                item.FieldVisible = false;
                            else if (itemau.AuthorityUsersType == 2)
                            {
                                item.FieldVisible = itemau.AuthorityUsers.Split(',').Contains(userid.ToString());
                            }
                            else if (itemau.AuthorityUsersType == 1)
                            {
                                item.FieldVisible = !itemau.AuthorityUsers.Split(',').Contains(userid.ToString());
                            }
                        }
                    }

                    // A hidden group hides the items inside it and then moves every item of the
                    // form below the group's top up by its height. Example: group Top 20, Height
                    // 100 moves an item at Top 150 to 50; a second hidden group shifts them again,
                    // and its own containment test uses the shifted tops.
                    if (item.FieldVisible == false && item.FieldType == 21)
                    {
                        double groupmaxtop = item.FieldTop + item.FieldHeight;
                        foreach (Tellera.Manager.Service.Models.Designer.OctopusItems itg in detail.Items.Where(x => x.FormID == formname))
                        {
                            if (itg.FieldLeft > item.FieldLeft && itg.FieldTop < groupmaxtop && itg.FieldTop > item.FieldTop)
                            {
                                if (itg.FieldLeft + itg.FieldWidth < item.FieldLeft + item.FieldWidth)
                                    itg.FieldVisible = false;
                            }
                        }


                        foreach (Tellera.Manager.Service.Models.Designer.OctopusItems itg in detail.Items.Where(x => x.FormID == formname && x.FieldTop > item.FieldTop))
                        {
                            itg.FieldTop = itg.FieldTop - item.FieldHeight;
                        }
                    }
                }
            }
        }
    }
}
