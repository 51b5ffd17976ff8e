/*
 * Runs report SQL against SQL Server and returns the results as DataTables, DataSets or error
 * text. GetQueryDataDataTable fills "$P" placeholders from form values through SetQueryValue,
 * which either adds SqlParameters to a shared dictionary or inlines escaped text, and then hands
 * the query to ReportResult. ReportResult swaps in the entity database name, can ask for column
 * metadata only, executes the query and turns binary columns into string columns. The form-report
 * methods look up a form's table in the project and select its rows by id. Most methods log
 * failures with Tools.LogYaz and return an empty result or the error message instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Tellera.Manager.Service.Models.Designer;
using TELLERA.Repository.Classes;
using TELLERA.Repository.DbMapping;
using System.Data.SqlClient;
using System.Data;
using Tellera.Manager.Service.Models;

namespace Tellera.Manager.Service.ModelService
{
    public class ReportService
    {

        #region "Genel"

        /// <summary>
        /// ResultTable is set even after a failure, so callers get an empty or partly filled table
        /// and must check Error. A nonzero type skips the binary-to-string conversion, and each
        /// paramlist entry becomes a SqlParameter.
        /// </summary>
        public static RecordResult ReportResult(string sql, bool onlyheader, string entdb, string connection, int userid = 0, int type = 0, Dictionary<string, object> paramlist = null)
        {
            RecordResult result = new RecordResult();
            DataTable table = new DataTable("OctopusTable");
            try
            {
                SqlConnection _conn = new SqlConnection(connection);
                // "$PEntDb$" is replaced before the bare form so no dollar is left over:
                // "$PEntDb$.dbo.T" with entdb "X" gives "X.dbo.T", while the reverse order would
                // give "X$.dbo.T".
                if (sql.Contains("$PEntDb"))
                {
                    sql = sql.Replace("$PEntDb$", entdb);
                    sql = sql.Replace("$PEntDb", entdb);
                }

                if (onlyheader)
                {
                    // With FMTONLY ON the server returns only column metadata and no rows, so the
                    // no-rows branch below builds the columns.
                    sql = "SET FMTONLY ON; " + sql + " SET FMTONLY OFF;";
                }
                // Every double quote is stripped from the statement, including any inside string
                // literals.
                sql = sql.Replace("\"", "");
                using (_conn)
                using (SqlCommand _cmd = new SqlCommand(sql, _conn))
                {
                    // A timeout of 0 makes the command wait without limit.
                    _cmd.CommandTimeout = 0;
                    if (paramlist != null)
                        foreach (var p in paramlist) _cmd.Parameters.Add(new SqlParameter(p.Key, p.Value));
                    _conn.Open();
                    SqlDataReader _dr = _cmd.ExecuteReader();

                    // Column names and types are copied from the reader so an empty result still
                    // carries its headers.
                    if (!_dr.HasRows) // İçi boş ise Empty Data hatası almamak için
                    {          
                        for (int i = 0; i < _dr.FieldCount; i++)
                            table.Columns.Add(_dr.GetName(i), _dr.GetFieldType(i));
                    }
                    else
                        table.Load(_dr); //DataTablo datası.

                    // A first pass gathers the names and positions of byte[] columns, and a second
                    // pass passes each one to ChangeColumnDataType to become a string column.
                    if (!onlyheader && type == 0)
                    {
                        System.Collections.ArrayList list = new System.Collections.ArrayList();
                        System.Collections.ArrayList indexList = new System.Collections.ArrayList();
                        for (int i = 0; i < table.Columns.Count; i++)
                        {
                            if (table.Columns[i].DataType == typeof(System.Byte[]))
                            {
                                list.Add(table.Columns[i].ColumnName);
                                indexList.Add(i);
                            }
                        }
                        for (int i = 0; i < list.Count; i++)
                            DatabaseService.ChangeColumnDataType(table, list[i].ToString(), Convert.ToInt32(indexList[i]), typeof(System.String));
                    }
                    _dr.Close();
                    _conn.Close();
                }
            }
            catch (Exception err)
            {
                Tools.LogYaz(err.Message, connection, userid);
                result.Error = err.Message;
            }
            result.ResultTable = table;

            return result;
        }
        /// <summary>
        /// Runs a statement that returns no rows and gives back "" on success or the SqlException
        /// message on failure. Exceptions of any other type are not caught here and reach the
        /// caller.
        /// </summary>
        public static string ReportResultBuilder(string sql, string entdb, string connection, int userid)
        {
            try
            {
                SqlConnection _conn = new SqlConnection(connection);
                if (sql.Contains("$PEntDb"))
                {
                    sql = sql.Replace("$PEntDb$", entdb);
                    sql = sql.Replace("$PEntDb", entdb);
                }

                sql = sql.Replace("\"", "");
                using (_conn)
                using (SqlCommand _cmd = new SqlCommand(sql, _conn))
                {
                    _cmd.CommandTimeout = 0;
                    _conn.Open();
                    _cmd.ExecuteNonQuery();
                    _conn.Close();
                    return "";
                }
            }
            catch (SqlException err)
            {
                Tools.LogYaz(err.Message, connection, userid);
                return err.Message;
            }
        }


        #endregion

        #region ReportService
        /// <summary>
        /// With id 0 the filter "where 1=0" returns no rows but the full column set, which gives an
        /// empty layout. Any other id selects rows by UserTableID. If no form has exactly that
        /// name, form is null, the exception is logged and an empty table named "new" is returned.
        /// </summary>
        public static DataTable GetFormReportsColumns(int ProjeID, string formname, int id, string entdb, string connection, int userid)
        {
            try
            {
                OctopusProject project = Tools.GetProjectID(ProjeID, false, 0, connection);
                OctopusForms form = project.Detail.Forms.FirstOrDefault(p => p.Name.Equals(formname));
                string tablename = form.TableName;

                string addstate = (id == 0) ? " where 1=0 " : " where UserTableID = " + id;
                string sql = "select * from " + tablename + " WITH (NOLOCK) " + addstate;

                DataTable dt = Tools.GetDataTableData(sql, entdb, userid, connection);
                dt.TableName = tablename;

                return dt;
            }
            catch (Exception err)
            {
                Tools.LogYaz(err.Message, connection, userid);
                return new DataTable("new");
            }
        }

        public static DataTable GetFormDetailReportsColumns(int ProjeID, string formname, int id, string entdb, string connection, int userid,
            int masterid = 0, string groupcol = "", string groupdata = "")
        {
            try
            {
                OctopusProject project = Tools.GetProjectID(ProjeID, false, 0, connection);
                OctopusForms form = project.Detail.Forms.FirstOrDefault(p => p.Name.Equals(formname));
                // Detail rows live in the form's table name plus "_DETAIL". If that table does not
                // exist, an empty table is returned without querying.
                string tablename = form.TableName + "_DETAIL";
                 if (!DbTools.TableControl(tablename, connection))
                     return new DataTable("New");
                string addstate = (id == 0) ? " where 1=0 " : " where MasterTableID = " + id;
                // A positive masterid replaces the MasterTableID filter. With both groupcol and
                // groupdata it filters that master's rows by one column value, with the value's
                // quotes doubled: masterid 5, groupcol "C" and groupdata "a'b" give "where
                // MasterTableID =5 and C='a''b'". Without both, it selects the single detail row
                // whose UserDetailTableID equals id.
                if (masterid > 0)
                {
                    if (!string.IsNullOrEmpty(groupdata) && !string.IsNullOrEmpty(groupcol))
                        addstate = "where MasterTableID =" + masterid + " and " + groupcol + "='" + groupdata.Replace("'", "''") + "'";
                    else
                        addstate = " where UserDetailTableID = " + id;
                }
                string sql = "select * from " + tablename + " WITH (NOLOCK) " + addstate + " ORDER BY LineNumber";

                DataTable dt = Tools.GetDataTableData(sql, entdb, userid, connection);
                dt.TableName = tablename;

                return dt;
            }
            catch (Exception err)
            {
                Tools.LogYaz(err.Message, connection, userid);
                return new DataTable("New");
            }
        }

        /// <summary>
        /// Loads the report fields saved for this project and form name. A null formname is matched
        /// as an empty string, and quotes in it are doubled.
        /// </summary>
        public static IList<ReportFields> GetReportsUserColumns(int ProjeID, string formname, string connection, int userid)
        {
            try
            {
                Repository<ReportFields> repo = new Repository<Models.Designer.ReportFields>(connection);
                IList<ReportFields> fieldslist = repo.GetAll("", "FieldProjectID = " + ProjeID + " and FieldFormID='" + (formname ?? "").Replace("'", "''") + "'").ResultList;

                return fieldslist;
            }
            catch (Exception err)
            {
                Tools.LogYaz(err.Message, connection, userid);
                return new List<ReportFields>();
            }
        }
        /// <summary>
        /// Runs each field's query and adds one table per field, in field order. If any key in cols
        /// is missing from datarow, the lookup throws and the whole call returns an empty DataSet.
        /// </summary>
        public static DataSet GetReportsUserData(List<ReportFields> fields, Dictionary<string, string> datarow, List<string> cols, string entdb, string connection, int userid)
        {
            try
            {
                DataSet set = new DataSet();
                foreach (var item in fields)
                {
                    string sql = item.FieldQuery;
                    // A query containing "return" gets no parameter dictionary, so its
                    // placeholders are inlined as text for Tools.GetIfStateValue. Other queries
                    // get a fresh dictionary for each field.
                    var paramlist = item.FieldQuery.Contains("return") ? null : new Dictionary<string, object>();
                    if (datarow != null && cols != null)
                    {
                        if (sql.Contains("$P"))
                        {
                            foreach (var key in cols)
                                sql = SetQueryValue(sql, key, datarow[key], paramlist);
                        }
                    }
                    if (item.FieldQuery.Contains("return"))
                    {
                        sql = Tools.GetIfStateValue(sql, userid, connection);
                    }
                    DataTable dt = Tools.GetDataTableData(sql, entdb, userid, connection, paramlist);
                    // Tables of fields with FiledType 2 are renamed FieldName_Table_FID, which
                    // keeps them apart in the set by the field's id.
                    if (item.FiledType == 2) dt.TableName = item.FieldName + "_Table_" + item.FID;
                    set.Tables.Add(dt);
                }

                return set;
            }
            catch (Exception err)
            {
                Tools.LogYaz(err.Message, connection, userid);
                return new DataSet();
            }
        }
        public static RecordResult GetQueryDataDataTable(int ProjeID, string formname, string query, Dictionary<string, string> formdata, bool onlyheader, int userid, string entdb, string connection, Dictionary<string, object> paramlist = null)
        {
            RecordResult result = new RecordResult();
            try
            {
                // With ProjeID 0 no project is loaded and items stays null, so each form value is
                // substituted only under its own key.
                OctopusProject project = ProjeID > 0 ? Tools.GetProjectID(ProjeID, false, 0, connection) : new OctopusProject();
                IEnumerable<OctopusItems> items = ProjeID > 0 ? project.Detail.Items.Where(p => p.FormID.Equals(formname)) : null;

                string sql = query;
                if (string.IsNullOrEmpty(sql))
                {
                    result.Error = "Empty Query";
                    return result;
                }
                #region Query if P
                // A "return" query drops any paramlist so that every value is inlined. Otherwise
                // the caller's dictionary is reused if given, which means parameter names continue
                // from its current count.
                paramlist = query.Contains("return") ? null : paramlist ?? new Dictionary<string, object>();
                if (sql.Contains("$P") && formdata != null)
                {
                    foreach (var s in formdata)
                    {
                        if (ProjeID > 0)
                        {
                            if (string.IsNullOrEmpty(s.Key)) continue;
                            OctopusItems item = new OctopusItems();

                            try
                            {
                                // If a project item has a null FieldName, Equals throws and this
                                // form value is skipped entirely, including the substitution by
                                // raw key further down.
                                item = items.FirstOrDefault(p => p.FieldName.Equals(s.Key));
                            }
                            catch (Exception)
                            {

                                continue;
                            }
                            if (item != null)
                            {
                                object cellvalue = s.Value;
                                // Values are converted by field type before substitution. Codes 6
                                // and 17 are parsed to DateTime, so inlined text reads "yyyyMMdd
                                // HH:mm:ss". Code 4 becomes "True" or "False" depending on whether
                                // the text contains "true". Code 3 has commas turned into dots, so
                                // "1,5" becomes "1.5".
                                if (item.FieldType == 6 || item.FieldType == 17)
                                {
                                    if (!string.IsNullOrEmpty(s.Value)) cellvalue = Convert.ToDateTime(s.Value);
                                }
                                else if (item.FieldType == 4)
                                {
                                    if (!string.IsNullOrEmpty(s.Value)) cellvalue = s.Value.Contains("true").ToString();
                                }
                                else if (item.FieldType == 3)
                                    if (!string.IsNullOrEmpty(s.Value)) cellvalue = s.Value.Replace(",", ".");
                                // A matched item is first substituted under its FieldUserName with
                                // the converted value. The raw key is then substituted with the
                                // unconverted text.
                                sql = SetQueryValue(sql, item.FieldUserName, cellvalue, paramlist);
                            }
                        }
                        sql = SetQueryValue(sql, s.Key, s.Value, paramlist);
                    }
                }
                #endregion

                // The current user's id is inlined for "$PActiveUser" after all form values are
                // placed.
                if (sql.Contains("$PActiveUser"))
                {
                    sql = sql.Replace("$PActiveUser$", userid.ToString());
                    sql = sql.Replace("$PActiveUser", userid.ToString());
                }
                // The test uses the original query text, so a "return" that came in only through
                // substituted values does not trigger evaluation.
                if (query.Contains("return"))
                {
                    sql = Tools.GetIfStateValue(sql, userid, connection);
                }
                return ReportResult(sql, onlyheader, entdb, connection, userid, 0, paramlist);
            }
            catch (Exception err)
            {
                Tools.LogYaz(err.Message, connection, userid);
                result.Error = err.Message;
                return result;
            }
        } 

        /// <summary>
        /// Doubles single quotes so the text can sit inside a '...' literal. A null value stays
        /// null.
        /// </summary>
        private static string EscapeSqlLiteral(string value)
        {
            if (value == null)
                return null;
            return value.Replace("'", "''");
        }

        /// <summary>
        /// Puts a form value in for "$P" + name (and the same with a closing "$"). With a paramlist, a placeholder that stands
        /// alone or fills a whole '...' literal becomes a parameter added to it; one inside a longer literal
        /// takes the text with its quotes doubled. With none (a query read by the C# evaluator), every
        /// placeholder takes that text. A date's text is 'yyyyMMdd HH:mm:ss'.
        /// </summary>
        public static string SetQueryValue(string sql, string name, object value, Dictionary<string, object> paramlist)
        {
            // A DateTime becomes "yyyyMMdd HH:mm:ss" and anything else goes through
            // Convert.ToString, where null gives an empty string. The text is escaped once and
            // reused for every inlined match.
            var text = EscapeSqlLiteral(value is DateTime date ? date.ToString("yyyyMMdd HH:mm:ss") : Convert.ToString(value));
            if (paramlist == null)
                return sql.Replace("$P" + name + "$", text).Replace("$P" + name, text);
            // One parameter name serves every match in this call. With an empty dictionary it is
            // "@OctopodP0", and the next call gets "@OctopodP1".
            var param = "@OctopodP" + paramlist.Count;
            // Group 1 catches an optional N prefix (not preceded by a word character) plus an
            // opening quote. When it matches, the pattern also requires a closing quote that is
            // not doubled. So "'$PName'" and "N'$PName$'" match as a whole and are replaced by the
            // bare parameter name, with no quotes.
            return Regex.Replace(sql, "((?:(?<!\\w)N)?')?\\$P" + Regex.Escape(name ?? "") + "\\$?(?(1)'(?!'))", m =>
            {
                var before = sql.Substring(0, m.Index);
                // An odd number of quotes before the match means the placeholder sits inside a
                // longer literal. An example is "like '%$PName%'", where one quote comes before
                // it. In that case, or when the opening quote is itself preceded by a quote, the
                // escaped text is inlined and any captured quotes are kept.
                if (before.Count(c => c == '\'') % 2 == 1 || (m.Groups[1].Success && before.EndsWith("'")))
                    return m.Groups[1].Value + text + (m.Groups[1].Success ? "'" : "");
                // A null value is stored as an empty string. Repeated matches simply overwrite the
                // same entry.
                paramlist[param] = value ?? "";
                return param;
            });
        }
        #endregion
    }

}
