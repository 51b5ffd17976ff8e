/*
 * Exposes a WCF report service that runs report SQL, lists database tables, views and columns,
 * manages report field rows, and reads related data for designer and mobile clients. Each
 * operation follows the same shape. It resolves a connection string from the request and builds a
 * ReportResponse with an empty DataSet and a default DataTable. Inside a try block it sets the
 * context user, writes a call log, does its work, and logs any exception with Tools.LogYaz instead
 * of rethrowing it. Query execution goes to ReportService and table access to Repository<T>.
 * Mobile callers send JSON-encoded inputs and get flattened lists or JSON strings back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel.Activation;
using System.Text;
using Tellera.Manager.Service.Base;
using Tellera.Manager.Service.Messages.Request;
using Tellera.Manager.Service.Messages.Response;
using Tellera.Manager.Service.ModelService;
using TELLERA.Repository.Classes;
using DbTools = TELLERA.Repository.DbMapping.DbTools;
using Newtonsoft.Json;
using static TELLERA.Repository.Classes.DbProvider;
using System.Data;
using Tellera.Manager.Service.Models;
using Tellera.Manager.Service.Models.Designer;
using Encoding = System.Text.Encoding;
using System.IO;
using System.Web.Hosting;
using System.Web.Script.Serialization;
using System.Reflection;
using HataGunluguRpt = Tellera.Manager.Service.Models.Designer.HataGunluguRpt;
using Newtonsoft.Json.Converters;


namespace Tellera.Manager.Service.Services
{
    /// <summary>
    /// Allowed mode lets the WCF host run this service with or without ASP.NET compatibility
    /// enabled.
    /// </summary>
    [AspNetCompatibilityRequirements(RequirementsMode = AspNetCompatibilityRequirementsMode.Allowed)]
    public class Reports : BaseService, Contracts.IReports
    {
        #region Report

        /// <summary>
        /// Sql sorgusunu çalıştırıp sonucunu döndürür
        /// </summary>
        /// <param name="request">request</param>

        public ReportResponse ReportResult(ReportRequest request)
        {
            #region initilaze
            // ReportUser is passed to GetConnectionString only here; every other operation passes
            // false, so this is the one call whose connection can change with that flag. The call
            // sits before the try block, so a failure while resolving the connection reaches the
            // caller as an exception, not as a response error.
            var database = Tools.GetConnectionString(request.Base, request.ReportUser);
            // Both containers start non-null, so an early return on error still gives callers an
            // empty DataSet and the default table. The mobile branch nulls them later.
            var response = new ReportResponse
            {
                DataSet = new System.Data.DataSet(),
                DataTable = Tools.GetDefaultDataTable()

            };
            #endregion

            #region global
            try
            {
                // The context user is set before the call log and before any query runs, and every
                // operation keeps this order. The log key is the runtime type name joined with the
                // method name, e.g. "Reports.ReportResult".
                SetContextUser(request, database);
                WriteLog(GetType().Name + "." + MethodBase.GetCurrentMethod().Name, database, request.CustomerID, request.UserId);

                // One Contains check covers both the bare and the dollar-terminated forms of the
                // token. request.sql must be non-null here; a null reaches the catch block as an
                // exception.
                if (request.sql.Contains("$PActiveUser"))
                {
                    // The terminated form is replaced first. If the bare token went first,
                    // "$PActiveUser$" would become "42$" for user 42 and leave a stray dollar sign
                    // in the SQL.
                    request.sql = request.sql.Replace("$PActiveUser$", request.UserId.ToString());
                    request.sql = request.sql.Replace("$PActiveUser", request.UserId.ToString());
                }

                // Same two-step replacement for the language token: with lang "tr", both
                // "$PActiveLang$" and "$PActiveLang" become tr. A null lang removes the tokens,
                // because String.Replace with a null new value deletes the matches.
                if (request.sql.Contains("$PActiveLang"))
                {
                    request.sql = request.sql.Replace("$PActiveLang$", request.lang);
                    request.sql = request.sql.Replace("$PActiveLang", request.lang);
                }

                // Regular path: ReportService.ReportResult returns a result object. HasError ends
                // the call with that error; otherwise its ResultTable becomes the response table.
                if (!request.ReportUser)
                {
                    var result = ReportService.ReportResult(request.sql, request.onlyheader, request.EntDb, database, request.UserId, request.type);

                    if (result.HasError)
                    {
                        response.AddError(result.Error);
                        return response;
                    }

                    response.DataTable = result.ResultTable;

                }
                else
                {

                    // Report-user path: ReportResultBuilder returns a string, and any non-empty
                    // value is recorded as an error. No table is taken from this call, so
                    // response.DataTable stays the default table set at the start.
                    var queryresult = ReportService.ReportResultBuilder(request.sql, request.EntDb, database, request.UserId);

                    #region ErrorHandle

                    if (!string.IsNullOrEmpty(queryresult))
                        response.AddError(queryresult);


                    #endregion
                }

                // Mobile clients receive the rows as select-list items instead of a table. This
                // applies on both paths above.
                if (request.LoginType == LoginType.ClientMobil)
                {
                    response.SelectListItemEmses = new List<SelectListItemTellera>();
                    for (var i = 0; i < response.DataTable.Rows.Count; i++)
                    {
                        // With two or more columns, the second column is the display text and the
                        // first is the value. With a single column, both come from that column.
                        // Example: row (7, "Ankara") gives Text "Ankara" and Value "7"; row ("X")
                        // gives "X" for both. DBNull cells become empty strings through ToString.
                        var text = response.DataTable.Columns.Count > 1 ? response.DataTable.Rows[i].ItemArray[1] : response.DataTable.Rows[i].ItemArray[0];

                        var value = response.DataTable.Rows[i].ItemArray[0];
                        // Only the first column's type is checked. A binary first column is
                        // decoded as UTF-8, so Value holds its text rather than the array type
                        // name.
                        if (response.DataTable.Columns[0].DataType == typeof(byte[]))
                            value = Encoding.UTF8.GetString((byte[])value);

                        var item = new SelectListItemTellera()
                        {
                            Text = text.ToString(),
                            Value = value.ToString()
                        };
                        response.SelectListItemEmses.Add(item);
                    }

                    // Both containers are cleared after the conversion, so the mobile response
                    // carries only SelectListItemEmses.
                    response.DataTable = null;
                    response.DataSet = null;
                }


            }
            catch (Exception ex)
            {

                // The exception is stored in the response and its message is logged with the
                // connection and user. The method then returns normally.
                response.AddError(ex);
                Tools.LogYaz(ex.Message, database, request.UserId);

            }
            #endregion
            return response;
        }

        /// <summary>
        /// Tabloları Listeler
        /// </summary>
        /// <param name="request">request</param>
        public ReportResponse TablesList(ReportRequest request)
        {
            #region initilaze
            var database = Tools.GetConnectionString(request.Base, false);
            var response = new ReportResponse
            {
                DataSet = new System.Data.DataSet(),
                DataTable = Tools.GetDefaultDataTable()

            };
            #endregion

            #region global
            try
            {
                SetContextUser(request, database);
                WriteLog(GetType().Name + "." + MethodBase.GetCurrentMethod().Name, database, request.CustomerID, request.UserId);
                // Repository<TableColumnList> serves as a generic row holder. The query aliases
                // sys.tables.name as both COLUMN_NAME and DATA_TYPE, so each row maps onto those
                // two properties and both hold the table name.
                var repository = new Repository<TableColumnList>(database, ProviderType.SqlServer);
                var dbname = request.EntDb;
                // A null or empty EntDb falls back to the DatabaseName app setting, and to "" if
                // that setting is absent.
                if (string.IsNullOrEmpty(dbname))
                    dbname = System.Configuration.ConfigurationManager.AppSettings["DatabaseName"] ?? "";
                // With local set, the catalog view of the connection's current database is read.
                // Otherwise the view name is prefixed with DbTools.SqlName(dbname) and a dot to
                // form a three-part name. Results are sorted by name.
                var query = "select name as COLUMN_NAME,name as DATA_TYPE from " + (request.local ? "" : DbTools.SqlName(dbname) + ".") + "sys.tables WItH (NOLOCK) order by name";
                var result = repository.GetAll(query).ResultList;
                foreach (var item in result)
                {
                    // Non-local entries keep the literal $PEntDb.dbo. token rather than the
                    // resolved database name: table Orders gets ID "$PEntDb.dbo.Orders", and a
                    // local one gets "Orders". Image holds the icon path for the entry.
                    item.ID = (request.local ? "" : "$PEntDb.dbo.") + item.COLUMN_NAME;
                    item.Image = "../Content/Images/sqltable.bmp";
                }
                response.TableColumnLists = result;
            }
            catch (Exception ex)
            {

                response.AddError(ex);
                Tools.LogYaz(ex.Message, database, request.UserId);

            }
            #endregion
            return response;
        }

        /// <summary>
        /// Viewları Listeler
        /// </summary>
        /// <param name="request">request</param>
        public ReportResponse ViewsList(ReportRequest request)
        {
            #region initilaze
            var database = Tools.GetConnectionString(request.Base, false);
            var response = new ReportResponse
            {
                DataSet = new System.Data.DataSet(),
                DataTable = Tools.GetDefaultDataTable()

            };
            #endregion

            #region global
            try
            {
                SetContextUser(request, database);
                WriteLog(GetType().Name + "." + MethodBase.GetCurrentMethod().Name, database, request.CustomerID, request.UserId);
                // Works like TablesList but reads sys.views, with no NOLOCK hint, and uses the
                // view icon.
                var repository = new Repository<TableColumnList>(database, ProviderType.SqlServer);
                var dbname = request.EntDb;
                if (string.IsNullOrEmpty(dbname))
                    dbname = System.Configuration.ConfigurationManager.AppSettings["DatabaseName"] ?? "";
                // Same local/qualified rule and name aliasing as the table list: each view name
                // fills both COLUMN_NAME and DATA_TYPE.
                var query = "select name as COLUMN_NAME,name as DATA_TYPE from " + (request.local ? "" : DbTools.SqlName(dbname) + ".") + "sys.views order by name";
                var result = repository.GetAll(query).ResultList;
                foreach (var item in result)
                {
                    item.ID = (request.local ? "" : "$PEntDb.dbo.") + item.COLUMN_NAME;
                    item.Image = "../Content/Images/sqlview.bmp";
                }
                response.TableColumnLists = result;
            }
            catch (Exception ex)
            {

                response.AddError(ex);
                Tools.LogYaz(ex.Message, database, request.UserId);

            }
            #endregion
            return response;
        }

        /// <summary>
        /// Seçili tablonun kolonlarını döndürür
        /// </summary>
        /// <param name="request">istek</param>
        public ReportResponse TableColList(ReportRequest request)
        {
            #region initilaze
            var database = Tools.GetConnectionString(request.Base, false);
            var response = new ReportResponse
            {
                DataSet = new System.Data.DataSet(),
                DataTable = Tools.GetDefaultDataTable()

            };
            #endregion

            #region global
            try
            {
                SetContextUser(request, database);
                WriteLog(GetType().Name + "." + MethodBase.GetCurrentMethod().Name, database, request.CustomerID, request.UserId);
                var repository = new Repository<TableColumnList>(database, ProviderType.SqlServer);
                var dbname = request.EntDb;
                if (string.IsNullOrEmpty(dbname))
                    dbname = System.Configuration.ConfigurationManager.AppSettings["DatabaseName"] ?? "";
                // Reads INFORMATION_SCHEMA.COLUMNS for a single TABLE_NAME in any schema. Single
                // quotes in the name are doubled, so O'Brien becomes 'O''Brien' inside the
                // literal. A null name becomes an empty literal that matches no table.
                var query = "select COLUMN_NAME,DATA_TYPE from " + (request.local ? "" : DbTools.SqlName(dbname) + ".") + "INFORMATION_SCHEMA.COLUMNS WITH (NOLOCK) where TABLE_NAME = '" + (request.tablename ?? "").Replace("'", "''") + "'";
                var result = repository.GetAll(query).ResultList;
                foreach (var item in result)
                {
                    item.Image = "../Content/Images/sqlcol.bmp";
                    // The ID is built from the unescaped tablename: table Orders with column
                    // Amount gives "$PEntDb.dbo.Orders.Amount" when not local, and "Orders.Amount"
                    // when local.
                    item.ID = (request.local ? "" : "$PEntDb.dbo.") + request.tablename + "." + item.COLUMN_NAME;
                }
                response.TableColumnLists = result;
            }
            catch (Exception ex)
            {

                response.AddError(ex);
                Tools.LogYaz(ex.Message, database, request.UserId);

            }
            #endregion
            return response;
        }

        /// <summary>
        /// Veritabanında tablo sayısını getirir
        /// </summary>
        /// <param name="request">request</param>

        public ReportResponse TablesCount(ReportRequest request)
        {
            #region initilaze
            var database = Tools.GetConnectionString(request.Base, false);
            var response = new ReportResponse
            {
                DataSet = new System.Data.DataSet(),
                DataTable = Tools.GetDefaultDataTable()

            };
            #endregion

            #region global
            try
            {
                SetContextUser(request, database);
                WriteLog(GetType().Name + "." + MethodBase.GetCurrentMethod().Name, database, request.CustomerID, request.UserId);
                var repository = new Repository<TableColumnList>(database, ProviderType.SqlServer);
                var dbname = request.EntDb;
                if (string.IsNullOrEmpty(dbname))
                    dbname = System.Configuration.ConfigurationManager.AppSettings["DatabaseName"] ?? "";
                // Counts rows of sys.tables using the same local or qualified database prefix as
                // TablesList.
                var query = "select count(*) from " + (request.local ? "" : DbTools.SqlName(dbname) + ".") + "sys.tables WItH (NOLOCK)";
                // GetByInt reads a single integer. The count goes into response.Id; no list is
                // filled.
                var result = repository.GetByInt(query);
                response.Id = result.ResultInt;

            }
            catch (Exception ex)
            {

                response.AddError(ex);
                Tools.LogYaz(ex.Message, database, request.UserId);

            }
            #endregion
            return response;
        }

        /// <summary>
        /// Veritabanında View sayısını getirir
        /// </summary>
        /// <param name="request">request</param>

        public ReportResponse ViewsCount(ReportRequest request)
        {
            #region initilaze
            var database = Tools.GetConnectionString(request.Base, false);
            var response = new ReportResponse
            {
                DataSet = new System.Data.DataSet(),
                DataTable = Tools.GetDefaultDataTable()

            };
            #endregion

            #region global
            try
            {
                SetContextUser(request, database);
                WriteLog(GetType().Name + "." + MethodBase.GetCurrentMethod().Name, database, request.CustomerID, request.UserId);
                var repository = new Repository<TableColumnList>(database, ProviderType.SqlServer);
                var dbname = request.EntDb;
                if (string.IsNullOrEmpty(dbname))
                    dbname = System.Configuration.ConfigurationManager.AppSettings["DatabaseName"] ?? "";
                // Same counting pattern over sys.views; the result is returned in response.Id.
                var query = "select count(*) from " + (request.local ? "" : DbTools.SqlName(dbname) + ".") + "sys.views";
                var result = repository.GetByInt(query);
                response.Id = result.ResultInt;

            }
            catch (Exception ex)
            {

                response.AddError(ex);
                Tools.LogYaz(ex.Message, database, request.UserId);

            }
            #endregion
            return response;
        }

        /// <summary>
        /// Formdan otomatik rapor kolonu almak için
        /// </summary>
        /// <param name="request">request</param>
        public ReportResponse GetFormReportsColumns(ReportRequest request)
        {
            #region initilaze
            var database = Tools.GetConnectionString(request.Base, false);
            var response = new ReportResponse
            {
                DataSet = new System.Data.DataSet(),
                DataTable = Tools.GetDefaultDataTable()

            };
            #endregion

            #region global
            try
            {
                SetContextUser(request, database);
                WriteLog(GetType().Name + "." + MethodBase.GetCurrentMethod().Name, database, request.CustomerID, request.UserId);
                // The DataTable returned for the project, form and request Id replaces the default
                // table as it is.
                var result = ReportService.GetFormReportsColumns(request.ProjeID, request.FormID, request.Id, request.EntDb, database, request.UserId);
                response.DataTable = result;

            }
            catch (Exception ex)
            {

                response.AddError(ex);
                Tools.LogYaz(ex.Message, database, request.UserId);

            }
            #endregion
            return response;
        }

        /// <summary>
        /// Detail dan otomatik rapor kolonu almak için
        /// </summary>
        /// <param name="request">request</param>
        public ReportResponse GetFormDetailReportsColumns(ReportRequest request)
        {
            #region initilaze
            var database = Tools.GetConnectionString(request.Base, false);
            var response = new ReportResponse
            {
                DataSet = new System.Data.DataSet(),
                DataTable = Tools.GetDefaultDataTable()

            };
            #endregion

            #region global
            try
            {
                SetContextUser(request, database);
                WriteLog(GetType().Name + "." + MethodBase.GetCurrentMethod().Name, database, request.CustomerID, request.UserId);
                // The detail variant gets the same project, form and Id, plus fixed trailing
                // arguments 0, "" and "".
                var result = ReportService.GetFormDetailReportsColumns(request.ProjeID, request.FormID, request.Id, request.EntDb, database, request.UserId, 0, "", "");
                response.DataTable = result;

            }
            catch (Exception ex)
            {

                response.AddError(ex);
                Tools.LogYaz(ex.Message, database, request.UserId);

            }
            #endregion
            return response;
        }

        /// <summary>
        /// Raporun kolonlarını Almak için
        /// </summary>
        /// <param name="request">request</param>
        public ReportResponse GetReportsUserColumns(ReportRequest request)
        {
            #region initilaze
            var database = Tools.GetConnectionString(request.Base, false);
            var response = new ReportResponse
            {
                DataSet = new System.Data.DataSet(),
                DataTable = Tools.GetDefaultDataTable()

            };
            #endregion

            #region global
            try
            {
                SetContextUser(request, database);
                WriteLog(GetType().Name + "." + MethodBase.GetCurrentMethod().Name, database, request.CustomerID, request.UserId);
                // Only the field definitions are returned, in ReportFields; no field query is
                // executed here.
                var result = ReportService.GetReportsUserColumns(request.ProjeID, request.FormID, database, request.UserId);
                response.ReportFields = result;

            }
            catch (Exception ex)
            {

                response.AddError(ex);
                Tools.LogYaz(ex.Message, database, request.UserId);

            }
            #endregion
            return response;
        }

        /// <summary>
        /// Raporun kolonlarını ve data sını  Almak için
        /// </summary>
        /// <param name="request">request</param>
        public ReportResponse GetReportsUserColumnsAndData(ReportRequest request)
        {
            #region initilaze
            var database = Tools.GetConnectionString(request.Base, false);
            var response = new ReportResponse
            {
                DataSet = new System.Data.DataSet(),
                DataTable = Tools.GetDefaultDataTable()

            };
            #endregion

            #region global
            try
            {
                SetContextUser(request, database);
                WriteLog(GetType().Name + "." + MethodBase.GetCurrentMethod().Name, database, request.CustomerID, request.UserId);
                // A fresh DataSet collects one table per matching field. If no field matches, the
                // response gets an empty set.
                var dataset = new System.Data.DataSet();
                var result = ReportService.GetReportsUserColumns(request.ProjeID, request.FormID, database, request.UserId);
                // Fields are kept only when FiledType equals request.type; all other field types
                // are skipped.
                foreach (var field in result.Where(p => p.FiledType.Equals(request.type)))
                {
                    var fieldquery = field.FieldQuery;
                    // Any FieldQuery whose text contains "return" is first evaluated through
                    // Tools.GetIfStateValue, and that result becomes the query. The test is a
                    // plain substring match.
                    if (fieldquery != null && fieldquery.Contains("return"))
                    {
                        fieldquery = Tools.GetIfStateValue(fieldquery, request.UserId, database);
                    }

                    // A null or empty query, including an empty result from GetIfStateValue,
                    // yields a placeholder table. It has one column named after the field and no
                    // rows, so the field still appears in the set.
                    if (string.IsNullOrEmpty(fieldquery))
                    {
                        var tempdatatable = new DataTable();
                        tempdatatable.Columns.Add(field.FieldName);
                        dataset.Tables.Add(tempdatatable);
                    }
                    else
                    {
                        // The query runs through Tools.GetDataTableData against EntDb. A result
                        // with no columns also receives the field-named column.
                        var sonuc = Tools.GetDataTableData(fieldquery, request.EntDb, request.UserId, database);
                        if (sonuc.Columns.Count == 0)
                        {
                            sonuc.Columns.Add(field.FieldName);
                        }
                        // Tables are named by FID, with the field name in front for type 2:
                        // FieldName "City" and FID 7 give "City_Table_7" for type 2 and "Table_7"
                        // otherwise. DataSet rejects duplicate table names, so two fields
                        // producing the same name end in the catch block.
                        sonuc.TableName = (request.type == 2 ? field.FieldName + "_" : "") + "Table_" + field.FID;
                        dataset.Tables.Add(sonuc);
                    }



                }


                response.DataSet = dataset;
            }
            catch (Exception ex)
            {

                response.AddError(ex);
                Tools.LogYaz(ex.Message, database, request.UserId);

            }
            #endregion
            return response;
        }

        /// <summary>
        /// Raporun datasını almak için
        /// </summary>
        /// <param name="request">request</param>

        public ReportResponse GetReportsUserData(ReportRequest request)
        {
            #region initilaze
            var database = Tools.GetConnectionString(request.Base, false);
            var response = new ReportResponse
            {
                DataSet = new System.Data.DataSet(),
                DataTable = Tools.GetDefaultDataTable()

            };
            #endregion

            #region global
            try
            {
                SetContextUser(request, database);
                WriteLog(GetType().Name + "." + MethodBase.GetCurrentMethod().Name, database, request.CustomerID, request.UserId);
                // fields is copied to a list, and datarow and cols are passed through unchanged.
                // The returned DataSet replaces the empty one; a null fields reaches the catch
                // block.
                var result = ReportService.GetReportsUserData(request.fields.ToList(), request.datarow, request.cols, request.EntDb, database, request.UserId);
                response.DataSet = result;

            }
            catch (Exception ex)
            {

                response.AddError(ex);
                Tools.LogYaz(ex.Message, database, request.UserId);

            }
            #endregion
            return response;
        }

        /// <summary>
        /// Rapor fieldını id ye göre almak için
        /// </summary>
        /// <param name="request">request</param>

        public ReportResponse ReportFieldID(ReportRequest request)
        {
            #region initilaze
            var database = Tools.GetConnectionString(request.Base, false);
            var response = new ReportResponse
            {
                DataSet = new System.Data.DataSet(),
                DataTable = Tools.GetDefaultDataTable()

            };
            #endregion

            #region global
            try
            {
                SetContextUser(request, database);
                WriteLog(GetType().Name + "." + MethodBase.GetCurrentMethod().Name, database, request.CustomerID, request.UserId);
                var repository = new Repository<ReportFields>(database, ProviderType.SqlServer);
                // The ReportFields row is looked up by a condition built from the string form of
                // request.Id.
                var result = repository.GetById("", "FID = " + request.Id, 0, true);
                response.ReportField = result.ResultT;

            }
            catch (Exception ex)
            {

                response.AddError(ex);
                Tools.LogYaz(ex.Message, database, request.UserId);

            }
            #endregion
            return response;
        }

        /// <summary>
        /// Rapor fieldını projeye komponente göre almak için
        /// </summary>
        /// <param name="request">request</param>
        public ReportResponse ReportFieldList(ReportRequest request)
        {

            #region initilaze
            var database = Tools.GetConnectionString(request.Base, false);
            var response = new ReportResponse
            {
                DataSet = new System.Data.DataSet(),
                DataTable = Tools.GetDefaultDataTable()

            };
            #endregion

            #region global
            try
            {
                SetContextUser(request, database);
                WriteLog(GetType().Name + "." + MethodBase.GetCurrentMethod().Name, database, request.CustomerID, request.UserId);
                var repository = new Repository<ReportFields>(database, ProviderType.SqlServer);
                // Returns all field rows for one project and form. ProjeID is inserted unquoted;
                // FormID is stringified, with null becoming "", and its quotes are doubled.
                // Example: ProjeID 12 and FormID "F'1" give "FieldProjectID = 12 and
                // FieldFormID='F''1'".
                var result = repository.GetAll("", "FieldProjectID = " + request.ProjeID + " and FieldFormID='" + (request.FormID + "").Replace("'", "''") + "'");
                response.ReportFields = result.ResultList;

            }
            catch (Exception ex)
            {

                response.AddError(ex);
                Tools.LogYaz(ex.Message, database, request.UserId);

            }
            #endregion
            return response;
        }

        /// <summary>
        /// Rapor fieldını id ye göre silmek için
        /// </summary>
        /// <param name="request">request</param>
        public ReportResponse ReportFieldRemove(ReportRequest request)
        {
            #region initilaze
            var database = Tools.GetConnectionString(request.Base, false);
            var response = new ReportResponse
            {
                DataSet = new System.Data.DataSet(),
                DataTable = Tools.GetDefaultDataTable()

            };
            #endregion

            #region global
            try
            {
                SetContextUser(request, database);
                WriteLog(GetType().Name + "." + MethodBase.GetCurrentMethod().Name, database, request.CustomerID, request.UserId);
                var repository = new Repository<ReportFields>(database, ProviderType.SqlServer);
                // Deletes straight from OCTOPOD_REPORTS_FIELDS by FID.
                var result = repository.Delete("Delete From OCTOPOD_REPORTS_FIELDS where FID = " + request.Id);
                // Item is boxed true when at least one row was affected and null otherwise. That
                // is the only place the outcome shows, since deleting zero rows adds no error.
                response.Item = result.ResultInt > 0 ? (object)true : null;


            }
            catch (Exception ex)
            {

                response.AddError(ex);
                Tools.LogYaz(ex.Message, database, request.UserId);

            }
            #endregion
            return response;
        }

        /// <summary>
        /// Rapor Fieldını kontroller için
        /// </summary>
        /// <param name="request">request</param>
        public ReportResponse ReportFieldControl(ReportRequest request)
        {
            #region initilaze
            var database = Tools.GetConnectionString(request.Base, false);
            var response = new ReportResponse
            {
                DataSet = new System.Data.DataSet(),
                DataTable = Tools.GetDefaultDataTable()

            };
            #endregion

            #region global
            try
            {
                SetContextUser(request, database);
                WriteLog(GetType().Name + "." + MethodBase.GetCurrentMethod().Name, database, request.CustomerID, request.UserId);
                var repository = new Repository<ReportFields>(database, ProviderType.SqlServer);
                // Looks up a field by project, form and field name. Both string values get quote
                // doubling, and null becomes "".
                var result = repository.GetById("", "FieldProjectID = " + request.ProjeID + " and FieldFormID = '" + (request.FormID + "").Replace("'", "''") + "' and FieldName = '" + (request.FieldName ?? "").Replace("'", "''") + "'");
                response.ReportField = result.ResultT;

            }
            catch (Exception ex)
            {

                // This catch only logs. No error is added to the response, so a failure reaches
                // the caller as a response without errors and without a ReportField.
                Tools.LogYaz(ex.Message, database, request.UserId);

            }
            #endregion
            return response;
        }
        /// <summary>
        /// Query style e göre datatable dönderir
        /// </summary>
        /// <param name="request">request</param>
        public ReportResponse GetQueryDataDataTable(ReportRequest request)
        {
            var response = new ReportResponse
            {
                DataSet = new System.Data.DataSet(),
                DataTable = Tools.GetDefaultDataTable()

            };
            #region global
            var database = Tools.GetConnectionString(request.Base, false);
            try
            {
                SetContextUser(request, database);
                WriteLog(GetType().Name + "." + MethodBase.GetCurrentMethod().Name, database, request.CustomerID, request.UserId);

                // Mobile clients send form values as a JSON object string in formdatamobile, and
                // the query as a JSON-encoded string. Both are decoded here: a query sent as
                // "\"select 1\"" becomes select 1.
                if (request.LoginType == LoginType.ClientMobil)
                {
                    var ser = new JavaScriptSerializer();
                    request.formdata = ser.Deserialize<Dictionary<string, string>>(request.formdatamobile);

                    if (!string.IsNullOrEmpty(request.query))
                        request.query = ser.Deserialize<string>(request.query);


                }

                // Only the language token is substituted here, in two steps as in ReportResult;
                // $PActiveUser is not replaced. request.query must be non-null at this point.
                if (request.query.Contains("$PActiveLang"))
                {
                    request.query = request.query.Replace("$PActiveLang$", request.lang);
                    request.query = request.query.Replace("$PActiveLang", request.lang);
                }

                // ReportService receives project, form name, query, form values and onlyheader. A
                // HasError result ends the call with that error.
                var result = ReportService.GetQueryDataDataTable(request.ProjeID, request.formname, request.query, request.formdata, request.onlyheader, request.UserId, request.EntDb, database);

                if (result.HasError)
                {
                    response.AddError(result.Error);
                    return response;
                }
                response.DataTable = result.ResultTable;
                // For mobile clients, column metadata is built and the table is sent as a JSON
                // string instead of a DataTable.
                if (request.LoginType == LoginType.ClientMobil)
                {
                    response.DataTableMobileColList = new List<GridColumnList>();
                    foreach (DataColumn column in response.DataTable.Columns)
                    {
                        var headerName = column.ColumnName;
                        // A leading "|" keeps the full name, bar included, as the header, while
                        // the column itself is renamed without the bar: "|Photo" gives title
                        // "|Photo" and column "Photo".
                        if (column.ColumnName.StartsWith("|"))
                        {
                            headerName = column.ColumnName;
                            column.ColumnName = column.ColumnName.Substring(1, column.ColumnName.Length - 1);
                        }

                        var colType = column.DataType.Name;
                        // String columns whose ColumnMapping is Hidden are reported with type
                        // "Image". Every other column uses its CLR type name, such as Int32 or
                        // DateTime.
                        if (colType == "String" && column.ColumnMapping == MappingType.Hidden)
                        {
                            colType = "Image";
                        }

                        // ColName and the real column both drop their spaces. "Customer Name"
                        // therefore becomes "CustomerName" in the metadata and in the serialized
                        // rows, while ColTitle keeps the spaced header. Two names that collide
                        // after removal, such as "A B" and "AB", make the rename throw and reach
                        // the catch block.
                        response.DataTableMobileColList.Add(new GridColumnList() { ColName = column.ColumnName.Replace(" ", ""), ColTitle = headerName, ColType = colType });
                        column.ColumnName = column.ColumnName.Replace(" ", "");
                    }
                    // The table is serialized with Newtonsoft.Json into DataTableMobile. Then the
                    // table and set are nulled, so the mobile response carries only the JSON and
                    // the column list.
                    response.DataTableMobile = JsonConvert.SerializeObject(response.DataTable,
                        new DataSetConverter());
                    response.DataTable = null;
                    response.DataSet = null;
                }


            }
            catch (Exception ex)
            {

                response.AddError(ex);
                Tools.LogYaz(ex.Message, database, request.UserId);

            }
            #endregion
            return response;
        }

        /// <summary>
        /// Query style e göre  selesctlist data turunda döndürür
        /// </summary>
        /// <param name="request">request</param>

        public ReportResponse GetQueryDataSelectList(ReportRequest request)
        {
            // SelectListItemEmses starts as an empty list, so error returns give an empty list
            // rather than null.
            var response = new ReportResponse
            {
                DataSet = new System.Data.DataSet(),
                DataTable = Tools.GetDefaultDataTable(),
                SelectListItemEmses = new List<SelectListItemTellera>()

            };
            #region global
            var database = Tools.GetConnectionString(request.Base, false);
            try
            {
                SetContextUser(request, database);
                WriteLog(GetType().Name + "." + MethodBase.GetCurrentMethod().Name, database, request.CustomerID, request.UserId);
                response.SelectListItemEmses = new List<SelectListItemTellera>();

                if (request.LoginType == LoginType.ClientMobil)
                {
                    var ser = new JavaScriptSerializer();
                    var formData = ser.Deserialize<Dictionary<string, string>>(request.formdatamobile);
                    // griddata is ignored when it is null, empty or the literal text "undefined".
                    if (!string.IsNullOrEmpty(request.griddata) && request.griddata != "undefined")
                    {
                        var gridData = ser.Deserialize<Dictionary<string, string>>(request.griddata);
                        foreach (var item in gridData)
                        {
                            // Merge rule: a grid UserTableID overwrites the form's value, and any
                            // other grid key is added only when the form lacks it. Example: form
                            // {UserTableID:1, A:x} plus grid {UserTableID:5, A:y, B:z} gives
                            // {UserTableID:5, A:x, B:z}.
                            if (item.Key == "UserTableID")
                            {
                                if (formData.ContainsKey("UserTableID"))
                                    formData["UserTableID"] = item.Value;
                            }

                            if (!formData.ContainsKey(item.Key))
                                formData.Add(item.Key, item.Value);
                        }
                    }

                    request.formdata = formData;

                    if (!string.IsNullOrEmpty(request.query))
                        request.query = ser.Deserialize<string>(request.query);


                }

                // Language token substitution as in the other query methods; the query must be
                // non-null.
                if (request.query.Contains("$PActiveLang"))
                {
                    request.query = request.query.Replace("$PActiveLang$", request.lang);
                    request.query = request.query.Replace("$PActiveLang", request.lang);
                }

                // The same ReportService query call as GetQueryDataDataTable; only the shape of
                // the output differs.
                var result = ReportService.GetQueryDataDataTable(request.ProjeID, request.formname, request.query, request.formdata, request.onlyheader, request.UserId, request.EntDb, database);

                if (result.HasError)
                {
                    response.AddError(result.Error);
                    return response;
                }

                // Every cell becomes one item, row by row and then column by column, with Text set
                // to the column name and Value to the cell text. For example, 2 rows by 3 columns
                // give 6 items, and the column names repeat for each row. An empty result gives an
                // empty list.
                for (var i = 0; i < result.ResultTable.Rows.Count; i++)
                {
                    for (var j = 0; j < result.ResultTable.Columns.Count; j++)
                    {
                        var text = result.ResultTable.Columns[j].ColumnName;

                        var value = result.ResultTable.Rows.Count > 0 ? result.ResultTable.Rows[i][j] : "";

                        // Binary cells are decoded as UTF-8 before ToString, so Value holds text
                        // rather than the array type name.
                        if (result.ResultTable.Columns[j].DataType == typeof(byte[]))
                            value = Encoding.UTF8.GetString((byte[])value);

                        var item = new SelectListItemTellera()
                        {
                            Text = text,
                            Value = value.ToString()
                        };
                        response.SelectListItemEmses.Add(item);
                    }

                }


            }
            catch (Exception ex)
            {

                response.AddError(ex);
                Tools.LogYaz(ex.Message, database, request.UserId);

            }
            #endregion
            return response;
        }

        /// <summary>
        /// Dosya Listesini Getirir
        /// </summary>
        /// <param name="request">request</param>
        public ReportResponse ReportFileList(ReportRequest request)
        {
            #region initilaze
            var database = Tools.GetConnectionString(request.Base, false);
            var response = new ReportResponse
            {
                DataSet = new System.Data.DataSet(),
                DataTable = Tools.GetDefaultDataTable()

            };
            #endregion

            #region global
            try
            {
                SetContextUser(request, database);
                WriteLog(GetType().Name + "." + MethodBase.GetCurrentMethod().Name, database, request.CustomerID, request.UserId);

                var result = new List<FileList>();
                // Files for a report live in Uploads/ReportFiles/<Id> under the application's base
                // directory.
                var filePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Uploads", "ReportFiles", request.Id.ToString());
                // A missing folder yields an empty list, not an error.
                if (Directory.Exists(filePath))
                {
                    // Only files directly inside the folder are listed. Directory.GetFiles gives
                    // no guaranteed order.
                    var fileList = Directory.GetFiles(filePath);
                    foreach (var item in fileList)
                    {
                        var file = new FileInfo(item);
                        // Names are returned without their extension: "summary.xlsx" becomes
                        // "summary", and names with no extension stay as they are.
                        var filename = string.IsNullOrEmpty(file.Extension) ? file.Name : file.Name.Replace(file.Extension, "");
                        var fileitem = new FileList()
                        {
                            Name = filename
                        };
                        result.Add(fileitem);
                    }
                }



                response.FileLists = result;

            }
            catch (Exception ex)
            {

                response.AddError(ex);
                Tools.LogYaz(ex.Message, database, request.UserId);

            }
            #endregion
            return response;
        }


        /// <summary>
        /// Rapor Bilgisi Ekler Yada Düzeltir
        /// </summary>
        /// <param name="request">request</param>
        public ReportResponse SaveAndUpdateData(ReportRequest request)
        {
            #region initilaze
            var database = Tools.GetConnectionString(request.Base, false);
            var response = new ReportResponse
            {
                DataSet = new System.Data.DataSet(),
                DataTable = Tools.GetDefaultDataTable()
            };
            // The repository is created before the try block, so the catch block can roll back on
            // the same provider.
            var repository = new Repository<OctopusItems>(database, ProviderType.SqlServer);
            #endregion

            #region global
            try
            {
                SetContextUser(request, database);
                WriteLog(GetType().Name + "." + MethodBase.GetCurrentMethod().Name, database, request.CustomerID, request.UserId);
                // A transaction is opened on the repository's provider. Each path below either
                // commits it or rolls it back before returning.
                repository.dbprovider.ConTranOpen();
                // The identity value of ReportFields chooses the action: 0 means insert, and any
                // other value means update of that record.
                var id = DatabaseService.GetIdentityValue(request.ReportFields);
                var result = id;
                if (id == 0)
                {
                    // Save's ResultInt is the new record id, and 0 counts as failure: the
                    // transaction is rolled back and a save-failure message is returned.
                    result = repository.Save(request.ReportFields).ResultInt;
                    if (result == 0)
                    {
                        repository.dbprovider.ConTranRollBack();
                        response.AddError("Kayıt İşlemi Yapılırken Hata Oluştu");
                        return response;
                    }
                }
                else
                {
                    // Update's ResultInt of 0 counts as failure and rolls back. On success, result
                    // keeps the existing id.
                    var saveres = repository.Update(request.ReportFields).ResultInt;
                    if (saveres == 0)
                    {
                        repository.dbprovider.ConTranRollBack();
                        response.AddError("Güncelleme İşlemi Yapılırken Hata Oluştu");
                        return response;

                    }
                }
                // response.Id is the record id in both cases: a new field saved as 15 returns 15,
                // and an update of record 9 returns 9. The commit runs only after Id is set.
                response.Id = result;
                repository.dbprovider.ConTranCommit();
            }
            catch (Exception ex)
            {
                repository.dbprovider.ConTranRollBack();
                response.AddError(ex);
                Tools.LogYaz(ex.Message, database, request.UserId);

            }
            #endregion
            return response;
        }

        /// <summary>
        /// Koşul ifadesinin değerini dönderir
        /// </summary>
        /// <param name="request">request</param>
        public ReportResponse GetIfStateValue(ReportRequest request)
        {
            #region initilaze
            var database = Tools.GetConnectionString(request.Base, false);
            var response = new ReportResponse
            {
                DataSet = new System.Data.DataSet(),
                DataTable = Tools.GetDefaultDataTable()

            };
            #endregion

            #region global
            try
            {
                SetContextUser(request, database);
                WriteLog(GetType().Name + "." + MethodBase.GetCurrentMethod().Name, database, request.CustomerID, request.UserId);


                // request.value is evaluated by the same Tools.GetIfStateValue helper used for
                // "return" field queries, and its result is placed in Item.
                response.Item = Tools.GetIfStateValue(request.value, request.UserId, database);
            }
            catch (Exception ex)
            {
                response.AddError(ex);
                Tools.LogYaz(ex.Message, database, request.UserId);
            }
            #endregion
            return response;
        }

        /// <summary>
        /// Aktif Datanın Entegrasyon Datasını Dönderir
        /// </summary>
        /// <param name="request">request</param>
        public ReportResponse GetIntegrationDbName(ReportRequest request)
        {
            #region initilaze
            var database = Tools.GetConnectionString(request.Base, false);
            var response = new ReportResponse
            {
                DataSet = new System.Data.DataSet(),
                DataTable = Tools.GetDefaultDataTable()

            };
            #endregion

            #region global
            try
            {
                SetContextUser(request, database);
                WriteLog(GetType().Name + "." + MethodBase.GetCurrentMethod().Name, database, request.CustomerID, request.UserId);
                // Only the DatabaseName app setting is read, with "" when it is missing. The
                // request serves solely for context and logging. This is the same fallback the
                // list methods use when EntDb is empty.
                var dbname = System.Configuration.ConfigurationManager.AppSettings["DatabaseName"] ?? "";
                response.Item = dbname;
            }
            catch (Exception ex)
            {
                response.AddError(ex);
                Tools.LogYaz(ex.Message, database, request.UserId);
            }
            #endregion
            return response;
        }

        /// <summary>
        /// Son Hata Kayıtlarını Dönderir
        /// </summary>
        /// <param name="request">request</param>
        public ReportResponse GetLastErrorList(ReportRequest request)
        {
            #region initilaze
            var database = Tools.GetConnectionString(request.Base, false);
            var response = new ReportResponse
            {
                DataSet = new System.Data.DataSet(),
                DataTable = Tools.GetDefaultDataTable()

            };
            #endregion

            #region global
            try
            {
                SetContextUser(request, database);
                WriteLog(GetType().Name + "." + MethodBase.GetCurrentMethod().Name, database, request.CustomerID, request.UserId);

                var repository = new Repository<HataGunluguRpt>(database, ProviderType.SqlServer);
                // Returns the 100 HATA_GUNLUGU rows with the highest LID, in descending order,
                // mapped onto HataGunluguRpt.
                response.LastErrorList = repository.GetAll("select top 100 * from HATA_GUNLUGU WITH (NOLOCK) order by LID desc").ResultList;
            }
            catch (Exception ex)
            {

                response.AddError(ex);
                Tools.LogYaz(ex.Message, database, request.UserId);
            }
            #endregion
            return response;
        }


        /// <summary>
        /// CSV verisinden geçici tablo oluşturup sorguyu çalıştırır
        /// </summary>
        /// <param name="request">request</param>
        public ReportResponse CreateTempTable(ReportRequest request)
        {
            #region initilaze
            var database = Tools.GetConnectionString(request.Base, false);
            var response = new ReportResponse
            {
                DataSet = new System.Data.DataSet(),
                DataTable = Tools.GetDefaultDataTable(),
                SelectListItemEmses = new List<SelectListItemTellera>()

            };
            #endregion

            #region global
            try
            {
                SetContextUser(request, database);
                WriteLog(GetType().Name + "." + MethodBase.GetCurrentMethod().Name, database, request.CustomerID, request.UserId);
                // The result goes back in DataTable, so the list initialized above is cleared.
                response.SelectListItemEmses = null;
                var ser = new JavaScriptSerializer();
                // The CSV text arrives JSON-encoded in request.sql and is decoded to a plain
                // string.
                var csv = ser.Deserialize<string>(request.sql);

                // Lines are split on "\n". Any "\r" left at line ends is removed later, when line
                // breaks are stripped from the whole batch.
                var lines = csv.Split('\n');
                if (lines.Length > 0)
                {
                    var query = "CREATE TABLE #OCTOPOD_CSV_TABLE (ID INT IDENTITY(1, 1) primary key , ";
                    // request.value must be a one-character string, such as "," or ";", because
                    // Convert.ToChar rejects empty or longer strings. The column count comes from
                    // the first line only.
                    var columns = lines[0].Split(Convert.ToChar(request.value));
                    // Columns are named by position: header "a;b;c" gives Col1, Col2 and Col3,
                    // each varchar(MAX), after the identity ID column.
                    for (var i = 0; i < columns.Length; i++)
                    {
                        query = query + "Col" + (i + 1);
                        query = query + " varchar(MAX) , ";
                    }

                    // Cuts the trailing ", " (two characters) left by the loop before closing the
                    // column list.
                    query = query.Substring(0, query.Length - 2);
                    query += ")";

                    for (var i = 0; i < lines.Length; i++)
                    {
                        // request.Id is the number of leading lines to skip: 1 skips a header
                        // line, and 0 inserts the header as a data row.
                        if (i < request.Id)
                            continue;

                        var rowdata = lines[i];
                        // Blank lines are skipped, such as the empty element produced by a
                        // trailing newline.
                        if (string.IsNullOrEmpty(rowdata))
                            continue;

                        // VALUES has no column list, so SQL Server fills the identity ID itself
                        // and each line must supply exactly as many fields as the first line.
                        // Otherwise the INSERT fails and the error comes back from the query call.
                        query += " INSERT INTO #OCTOPOD_CSV_TABLE VALUES (";

                        // Splitting is plain, so quote marks in the CSV do not protect delimiters.
                        // Each field becomes a string literal with single quotes doubled: O'Neil
                        // becomes 'O''Neil'.
                        foreach (var item in lines[i].Split(Convert.ToChar(request.value)))
                            query = query + "'" + item.Replace("'", "''") + "',";

                        // Removes the trailing comma after the last value.
                        query = query.Substring(0, query.Length - 1);
                        query += ")";
                    }

                    // Line breaks are stripped from the entire batch, including any inside values,
                    // so the CREATE and INSERT statements run as one line.
                    query = query.Replace("\r\n", "").Replace("\n", "").Replace("\r", "");
                    // The generated statements are placed before the caller's query, so that query
                    // can read #OCTOPOD_CSV_TABLE in the same batch. A # temporary table exists
                    // only within its session.
                    request.query = query + " " + request.query;
                }

                // Same mobile form and grid merge as GetQueryDataSelectList: the grid's
                // UserTableID wins, and other grid keys fill only missing form keys.
                if (request.LoginType == LoginType.ClientMobil)
                {
                    var formData = ser.Deserialize<Dictionary<string, string>>(request.formdatamobile);
                    if (!string.IsNullOrEmpty(request.griddata) && request.griddata != "undefined")
                    {
                        var gridData = ser.Deserialize<Dictionary<string, string>>(request.griddata);
                        foreach (var item in gridData)
                        {
                            if (item.Key == "UserTableID")
                            {
                                if (formData.ContainsKey("UserTableID"))
                                    formData["UserTableID"] = item.Value;
                            }

                            if (!formData.ContainsKey(item.Key))
                                formData.Add(item.Key, item.Value);
                        }
                    }
                    request.formdata = formData;

                }





                // request.query runs as sent, together with the prefixed CSV statements. Here it
                // is not JSON-decoded and no $PActiveLang substitution takes place.
                var result = ReportService.GetQueryDataDataTable(request.ProjeID, request.formname, request.query, request.formdata, request.onlyheader, request.UserId, request.EntDb, database);

                if (result.HasError)
                {
                    response.AddError(result.Error);
                    return response;
                }
                response.DataTable = result.ResultTable;



            }
            catch (Exception ex)
            {
                response.AddError(ex);
                Tools.LogYaz(ex.Message, database, request.UserId);
            }
            #endregion
            return response;
        }

        /// <summary>
        /// Proje old data listesi
        /// </summary>
        /// <param name="request">request</param>
        public ReportResponse GetProjectOldDateList(ReportRequest request)
        {
            #region initilaze
            var database = Tools.GetConnectionString(request.Base, false);
            var response = new ReportResponse
            {
                DataSet = new System.Data.DataSet(),
                DataTable = Tools.GetDefaultDataTable()
            };
            #endregion

            #region global
            try
            {
                SetContextUser(request, database);
                // Lists backup rows whose ProjectIDOld equals ProjeID, newest CreateDate first.
                // The left join adds the creator's UserFullName and keeps rows that have no
                // matching user.
                var querystring = "select ProjectID,ProjectIDOld,PB.CreateDate ,UserFullName from OCTOPOD_PROJECTS_BACKUP PB WITH (NOLOCK) left outer join OCTOPOD_MANAGER_USERS  WITH (NOLOCK)  on UserID = CreateUser where ProjectIDOld = " + request.ProjeID + " order by PB.CreateDate desc";

                WriteLog(GetType().Name + "." + MethodBase.GetCurrentMethod().Name, database, request.CustomerID, request.UserId);
                // The query runs through ReportService.ReportResult with onlyheader false and type
                // 0. A HasError result returns its error; otherwise its table is returned.
                var result = ReportService.ReportResult(querystring, false, request.EntDb, database, request.UserId, 0);

                if (result.HasError)
                {
                    response.AddError(result.Error);
                    return response;
                }

                response.DataTable = result.ResultTable;
            }
            catch (Exception ex)
            {

                response.AddError(ex);
                Tools.LogYaz(ex.Message, database, request.UserId);

            }
            #endregion
            return response;
        }
        #endregion
    }
}
