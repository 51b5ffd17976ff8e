/*
 * Builds and runs SQL Server DDL that creates or extends user-defined form tables and their
 * _DETAIL tables, and builds the INSERT, UPDATE and DELETE text that stores posted form values in
 * them. CreateAndUpdateTable is the schema entry point: it checks sys.tables, then either
 * generates a full CREATE TABLE through TableQuery or TableDetailQuery, or adds missing columns
 * through the column-control methods. GetFieldType maps numeric type codes to column definitions,
 * and the default-value helpers backfill rows that already exist. The query builders turn posted
 * string dictionaries into SQL with values embedded as literals, using ConvertToDbValue and
 * ConvertToDbValueDetail to render each type code as quoted text, a number, a date or hex. Most
 * methods catch exceptions and return an empty string, false, zero or a Result carrying the
 * message, so callers have to test for those values instead of expecting a throw.
 */
using System;
using TableColumnList = Tellera.Manager.Service.Models.Designer.TableColumnList;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Text;
using Tellera.Manager.Service.Models;
using Tellera.Manager.Service.Models.Designer;
using Tellera.Manager.Service.Models.Document;
using TELLERA.Repository.Attributes;
using TELLERA.Repository.Classes;
using TELLERA.Repository.DbMapping;

namespace Tellera.Manager.Service.ModelService
{
    /// <summary>
    /// Holds no fields, so no state is shared between calls. Each static method builds its own
    /// Repository from the connection name it is given, or uses the one passed in.
    /// </summary>
    public class DatabaseService
    {
        /// <summary>
        /// Tabloda kayıt olup olmadıgını kontrol eder
        /// </summary>
        /// <param name="tablename">Tablo</param>
        /// <param name="connection">DB ADI</param>
        private static bool TableControl(string tablename, string connection, int userid)
        {
            try
            {
                // GetByInt returns the COUNT(*) scalar in ResultInt. Any positive count means a
                // table with exactly this name exists in the connected database.
                var repository = new Repository<Models.Designer.OctopusProject>(connection);
                // Single quotes in the name are doubled so the name stays inside the string
                // literal. A null tablename is interpolated as nothing, so the filter becomes name
                // = '' and the count is zero.
                var query = $@"select COUNT(*) from  sys.tables WITH (NOLOCK) where name = '{tablename?.Replace("'", "''")}'";
                var result = repository.GetByInt(query, true);
                return result.ResultInt > 0;
            }
            catch (Exception ex)
            {
                // Any failure, including a connection error, is logged and reported as "table
                // absent". CreateAndUpdateTable will then attempt a CREATE TABLE for a table that
                // may already exist.
                Tools.LogYaz(ex.Message, connection, userid);
                return false;
            }
        }
        /// <summary>
        /// Reports whether a function named dbo.fn_&lt;tablename&gt; exists. The type list FN, IF,
        /// TF, FS and FT covers SQL Server scalar, inline table-valued, multi-statement
        /// table-valued and CLR scalar and table functions, so any of these kinds counts.
        /// </summary>
        public static bool TableFunctionControl(string tablename, string connection, int userid)
        {
            try
            { 
                var repository = new Repository<Models.Designer.OctopusProject>(connection);
                // Example: tablename Orders gives dbo.fn_Orders, which OBJECT_ID resolves in the
                // current database. An unknown name makes OBJECT_ID return NULL, so no row matches
                // and the count is zero.
                string function = "dbo.fn_"+ tablename;
                var query = $@"SELECT COUNT(*) FROM sys.objects WHERE object_id = OBJECT_ID(N'{function.Replace("'", "''")}') AND type in (N'FN', N'IF', N'TF', N'FS', N'FT')";
                var result = repository.GetByInt(query, true);
                return result.ResultInt > 0;
            }
            catch (Exception ex)
            {
                Tools.LogYaz(ex.Message, connection, userid);
                return false;
            }
        }
        /// <summary>
        /// Creates dbo.fn_&lt;tablename&gt; as an inline table-valued function that returns every
        /// row of the table. The result is true only when Save reports a ResultInt above zero.
        /// Exceptions are logged and give false.
        /// </summary>
        public static bool CreateTableFunction(string tablename, string connection, int userid)
        {
            try
            {
                var repository = new Repository<Models.Designer.OctopusProject>(connection);
                string function = "dbo.fn_" + tablename;
                // The three parameters are declared in the signature but not referenced in the
                // body, so callers must pass them while they have no effect on which rows come
                // back. The table name is placed into the statement as given.
                var query = $"CREATE FUNCTION {function} (\t@active_userid int, @pasif int, @lang nvarchar(10)  ) RETURNS TABLE AS RETURN ( SELECT *  FROM {tablename}  WITH (NOLOCK) )";
                var result = repository.Save(query, true);
                return result.ResultInt > 0;
            }
            catch (Exception ex)
            {
                Tools.LogYaz(ex.Message, connection, userid);
                return false;
            }
        }
        /// <summary>
        /// Tablolari Olusturur
        /// </summary>
        /// <param name="tablename">Tablo</param>
        /// <param name="fields">Form</param>
        /// <param name="rpt"></param>
        /// <param name="connection">DB ADI</param>
        public static Result<int> CreateAndUpdateTable(string tablename, List<OctopusItems> fields, List<TemplateDetailList> gridfields, Repository<Models.Designer.OctopusProject> rpt, string connection, int userid)
        {
            // Left untouched on success and when tablename is empty, so an error-free Result means
            // nothing failed, not that something was created or changed.
            var result = new Result<int>();
            try
            {
                if (string.IsNullOrEmpty(tablename))
                    return result;

                // A null grid list becomes empty so the Where filters below can run without a null
                // check.
                if (gridfields == null)
                    gridfields = new List<TemplateDetailList>();

                var gridmaster = false;
                // Only the first master-detail item sets GridMaster and supplies the width and
                // font-size values used further down. When the form has no such item, a new
                // OctopusItems with its default property values is used instead.
                var grid = fields.FirstOrDefault(p => p.FieldType.Equals((int)FormItemType.MasterDetail)) ?? new OctopusItems();
                gridmaster = grid.GridMaster;
                // The detail table name is always the master name plus the literal suffix _DETAIL.
                // GetNewFormQueryDetail and GetNewFormRemoveDetailQuery append the same suffix, so
                // they address the same table.
                string tabledetailname = tablename + "_DETAIL";
                #region Ana Tablo
                // TableControl returns false both when the table is missing and when its own query
                // fails. Either case leads into the CREATE branch.
                if (!TableControl(tablename,connection, userid))//tablo yok
                {
                    // grid.FieldTableWidth and grid.FieldFontSize are passed by position as
                    // TableQuery's iskonto and masraf counts. Those counts decide how many
                    // IskontoN and MasrafN column pairs are added when gridmaster is true. A width
                    // of 3 adds Iskonto1 to Iskonto3 together with their _Type columns.
                    string tableQuery = TableQuery(tablename, fields, gridmaster, gridfields.Where(p => p.FieldID.Equals(grid.FieldName)).ToList(), grid.FieldTableWidth, grid.FieldFontSize, connection);
                    // TableQuery returns an empty string on exception. Save then receives that
                    // empty text, and its HasError is the only failure signal passed back to the
                    // caller.
                    var resultQuery = rpt.Save(tableQuery);
                    if (resultQuery.HasError)
                        return resultQuery;
                }
                else//tablo var
                {
                    // TableColumnControl receives the same positional width and font-size values
                    // and only adds columns that are missing. The table that already exists is
                    // never dropped or altered in type.
                    var result2 = TableColumnControl(tablename, fields, gridmaster, gridfields.Where(p => p.FieldID.Equals(grid.FieldName)).ToList(), grid.FieldTableWidth, grid.FieldFontSize, rpt, connection);
                    if (result2.HasError)
                        return result2;
                }
                #endregion

                #region Detay Tablo
                //detay
                if (!gridmaster)
                {
                    // Runs only when gridmaster is false. In that case grid rows live in the
                    // separate _DETAIL table. With gridmaster true, grid columns were merged into
                    // the main table above and no detail table is touched.
                    if (!TableControl(tabledetailname, connection, userid))
                    {
                        // Runs once for each master-detail item, every time with the same detail
                        // table name. Each pass receives only the grid rows whose FieldID equals
                        // that item's FieldName, plus that item's own width and font-size values.
                        foreach (var f in fields.Where(p => p.FieldType.Equals((int)FormItemType.MasterDetail)))
                        {
                            var tableQuery = TableDetailQuery(tabledetailname, gridfields.Where(p => p.FieldID.Equals(f.FieldName)).ToList(), f.FieldTableWidth, f.FieldFontSize);
                            var resultQuery = rpt.Save(tableQuery);
                            if (resultQuery.HasError)
                                return resultQuery;
                        }
                    }
                    else
                    {
                        foreach (var f in fields.Where(p => p.FieldType.Equals((int)FormItemType.MasterDetail)))
                        {
                            // Unlike the create branch, the bool outcome of this call does not
                            // change what CreateAndUpdateTable returns.
                            TableDetailColumnControl(tabledetailname, gridfields.Where(p => p.FieldID.Equals(f.FieldName)).ToList(), f.FieldTableWidth, f.FieldFontSize, rpt, connection);
                        }
                    }
                }
                #endregion
            }
            catch (Exception ex)
            {
                // The exception text is both logged and copied into Result.Error, so the caller
                // sees HasError without a throw.
                Tools.LogYaz(ex.Message, connection, userid);
                result.Error = ex.Message;
            }

            return result;
        }
        /// <summary>
        /// Tabloda eksik kolonlari oluşturma
        /// </summary>
        /// <param name="tablename">Tablo</param>
        /// <param name="fields">Form</param>
        /// <param name="gridmaster">GridMasterEditorGoster</param>
        /// <param name="gridfields">Detay</param>
        /// <param name="rpt"></param>
        /// <param name="connection">DB ADI</param>
        private static Result<int> TableColumnControl(string tablename, List<OctopusItems> fields, bool gridmaster, List<TemplateDetailList> gridfields,int iskonto, int masraf, Repository<Models.Designer.OctopusProject> rpt, string connection)
        {
            // Returns an empty Result when every missing column was added. On the first failed
            // ALTER or UPDATE it returns that failing Result at once. Columns already added stay
            // in place, because no transaction wraps the loop.
            var result = new Result<int>();
            try
            {
                var rptcolumn = new Repository<Models.Designer.TableColumnList>(connection);
                // The existing column names are read once, before any ALTER. Every existence check
                // below compares against this snapshot, not against the live table.
                var table = rptcolumn.GetAll($@"select COLUMN_NAME,DATA_TYPE  from INFORMATION_SCHEMA.COLUMNS WITH (NOLOCK) where TABLE_NAME = '{tablename?.Replace("'", "''")}'");
                if (table.HasError)
                {
                    // If the column list cannot be read, nothing is altered and the repository
                    // error is passed on.
                    result.Error = table.Error;
                    return result;
                }
                #region Ana Tablo
                foreach (var p in fields)
                {
                    // Items marked FieldOnlyForm and type codes rejected by FieldTypeControl never
                    // get a column. TableQuery and the insert and update builders apply the same
                    // two filters, so all of them agree on which fields are stored.
                    if (p.FieldOnlyForm == true)
                        continue;
                    if (!FieldTypeControl(p.FieldType))
                        continue;
                    // string.Equals compares ordinally and case-sensitively, so an existing column
                    // Price does not match a field named price.
                    TableColumnList column = table.ResultList.FirstOrDefault(c => c.COLUMN_NAME.Equals(p.FieldUserName));
                    if (column != null)
                        continue;

                    StringBuilder builder = new StringBuilder();
                    builder.Append("ALTER TABLE " + tablename + " ADD ");
                    // Example: a field of type 2 with width 100 produces ALTER TABLE T ADD Name
                    // nvarchar(100) COLLATE database_default NULL.
                    builder.Append(p.FieldUserName + " " + GetFieldType(p.FieldType, p.FieldTableWidth, false, p.FieldFormat));

                    var r1 = rpt.Save(builder.ToString());
                    if (r1.HasError)
                        return r1;
                    // Rows that already exist are filled with the type's default, such as '' for
                    // code 2 or 0 for code 3, so the new nullable column does not stay NULL in old
                    // rows.
                    rpt.Update($@"UPDATE {tablename} SET {p.FieldUserName} = {GetDbDefaultValue(p.FieldType)}");
                }
                #endregion

                #region Detay Tablo
                // Grid columns are added to the main table only when gridmaster is true. This
                // mirrors TableQuery's gridmaster section, so a newly created table and an
                // extended one end up with the same grid columns.
                if (gridmaster)
                {
                    foreach (var p in gridfields)
                    {
                        if (p.ColumnOnlyGrid == true)
                            continue;
                        // A grid column whose name equals a form field's FieldUserName is skipped,
                        // because the form loop above already covers that column.
                        if (fields.FirstOrDefault(r => r.FieldUserName.Equals(p.ColumnName)) != null)
                            continue;
                        TableColumnList column = table.ResultList.FirstOrDefault(c => c.COLUMN_NAME.Equals(p.ColumnName));
                        if (column != null)
                            continue;

                        StringBuilder builder = new StringBuilder();
                        builder.Append("ALTER TABLE " + tablename + " ADD ");
                        // The grid overload of GetFieldType uses the TemplateDetailList numbering.
                        // For example, ColumnType 1 with ColumnTableWidth 30 gives nvarchar(30).
                        builder.Append(p.ColumnName + " " + GetFieldType(p, false));

                        var r1 = rpt.Save(builder.ToString());
                        if (r1.HasError)
                            return r1;
                        // Uses the detail numbering for the backfill value, matching the detail
                        // overload of GetFieldType used for the column itself.
                        var r2 = rpt.Update($@"UPDATE {tablename} SET {p.ColumnName} = {GetDbDefaultValueDetail(p.ColumnType)}");

                        if (r2.HasError)
                            return r2;
                    }


                    // Example: iskonto 2 ensures float columns Iskonto1 and Iskonto2 and int
                    // columns Iskonto1_Type and Iskonto2_Type. Each newly added column is then
                    // filled with 0 in existing rows.
                    for (var x = 0; x < iskonto; x++)
                    {
                        var colname = "Iskonto" + (x + 1);
                        var column = table.ResultList.FirstOrDefault(c => c.COLUMN_NAME.Equals(colname));
                        // When IskontoN already exists, continue moves straight to the next index,
                        // so IskontoN_Type is not looked at in that pass.
                        if (column != null)
                            continue;
                        StringBuilder builder = new StringBuilder();
                        builder.Append("ALTER TABLE " + tablename + " ADD ");
                        builder.Append(colname + " float NULL");

                        var r1 = rpt.Save(builder.ToString());
                        if (r1.HasError)
                            return r1;
                        var r2 = rpt.Update($@"UPDATE {tablename} SET {colname} = 0");

                        if (r2.HasError)
                            return r2;
                        colname = "Iskonto" + (x + 1) + "_Type";
                        if (table.ResultList.FirstOrDefault(c => c.COLUMN_NAME.Equals(colname)) != null)
                            continue;
                        builder = new StringBuilder();
                        builder.Append("ALTER TABLE " + tablename + " ADD ");
                        builder.Append(colname + " int NULL");

                        var r3 = rpt.Save(builder.ToString());
                        if (r3.HasError)
                            return r3;
                        var r4 = rpt.Update($@"UPDATE {tablename} SET {colname} = 0");

                        if (r4.HasError)
                            return r4;
                    }
                    // Same pattern as the Iskonto loop, driven by the masraf count. It creates
                    // float MasrafN and int MasrafN_Type columns, numbered from 1.
                    for (var x = 0; x < masraf; x++)
                    {
                        var colname = "Masraf" + (x + 1);
                        var column = table.ResultList.FirstOrDefault(c => c.COLUMN_NAME.Equals(colname));
                        if (column != null)
                            continue;
                        StringBuilder builder = new StringBuilder();
                        builder.Append("ALTER TABLE " + tablename + " ADD ");
                        builder.Append(colname + " float NULL");

                        var r1 = rpt.Save(builder.ToString());
                        if (r1.HasError)
                            return r1;
                        var r2 = rpt.Update($@"UPDATE {tablename} SET {colname} = 0");

                        if (r2.HasError)
                            return r2;
                        colname = "Masraf" + (x + 1) + "_Type";
                        if (table.ResultList.FirstOrDefault(c => c.COLUMN_NAME.Equals(colname)) != null)
                            continue;
                        builder = new StringBuilder();
                        builder.Append("ALTER TABLE " + tablename + " ADD ");
                        builder.Append(colname + " int NULL");

                        var r3 = rpt.Save(builder.ToString());
                        if (r3.HasError)
                            return r3;
                        var r4 = rpt.Update($@"UPDATE {tablename} SET {colname} = 0");

                        if (r4.HasError)
                            return r4;

                    }
                }
                #endregion
            }
            catch(Exception ex)
            {
                // Logs through LogYaz.Yaz with the connection only. The other methods use
                // Tools.LogYaz with a user id.
                LogYaz.Yaz(ex.Message, connection);
                result.Error = ex.Message;
            }

            return result;
        }
        /// <summary>
        /// Detay tabloda eksik kolonlari oluşturma
        /// </summary>
        /// <param name="tablename">Tablo</param>
        /// <param name="gridfields">Detay</param>
        /// <param name="rpt"></param>
        /// <param name="connection">DB ADI</param>
        private static bool TableDetailColumnControl(string tablename, List<TemplateDetailList> gridfields,int iskonto, int masraf, Repository<Models.Designer.OctopusProject> rpt, string connection)
        {
            try
            {
                // Works like TableColumnControl but reports only true or false, and treats a zero
                // ResultInt from Save as failure instead of reading HasError.
                var rptcolumn = new Repository<Models.Designer.TableColumnList>(connection);
                var table = rptcolumn.GetAll($@"select COLUMN_NAME,DATA_TYPE  from INFORMATION_SCHEMA.COLUMNS WITH (NOLOCK) where TABLE_NAME = '{tablename?.Replace("'", "''")}'");
                // Stops only on a null result. An error carried inside the Result is not examined
                // here.
                if (table == null)
                    return false;

                #region Detay Tablo
                foreach (var p in gridfields)
                {
                    if (p.ColumnOnlyGrid == true)
                        continue;
                    // No overlap check with form fields is made, because the detail table holds
                    // grid columns only.
                    TableColumnList column = table.ResultList.FirstOrDefault(c => c.COLUMN_NAME.Equals(p.ColumnName));
                    if (column != null)
                        continue;

                    StringBuilder builder = new StringBuilder();
                    builder.Append("ALTER TABLE " + tablename + " ADD ");
                    builder.Append(p.ColumnName + " " + GetFieldType(p, false));

                    // A ResultInt of 0 from Save ends the method with false. ALTERs that already
                    // succeeded remain applied.
                    var r1 = rpt.Save(builder.ToString()).ResultInt;
                    if (r1 == 0) return false;
                    rpt.Update($@"UPDATE {tablename} SET {p.ColumnName} = {GetDbDefaultValueDetail(p.ColumnType)}");
                }
                // Iskonto pairs for the detail table, following the same rule as in
                // TableColumnControl: an existing IskontoN skips its _Type check.
                for (var x = 0; x < iskonto; x++)
                {
                    var colname = "Iskonto" + (x + 1);
                    var column = table.ResultList.FirstOrDefault(c => c.COLUMN_NAME.Equals(colname));
                    if (column != null)
                        continue;
                    StringBuilder builder = new StringBuilder();
                    builder.Append("ALTER TABLE " + tablename + " ADD ");
                    builder.Append(colname + " float NULL");

                    var r1 = rpt.Save(builder.ToString()).ResultInt;
                    if (r1 == 0)
                        return false;
                    rpt.Update($@"UPDATE {tablename} SET {colname} = 0");

                    colname = "Iskonto" + (x + 1) + "_Type";
                    if (table.ResultList.FirstOrDefault(c => c.COLUMN_NAME.Equals(colname)) != null)
                        continue;
                    builder = new StringBuilder();
                    builder.Append("ALTER TABLE " + tablename + " ADD ");
                    builder.Append(colname + " int NULL");

                    var r2 = rpt.Save(builder.ToString()).ResultInt;
                    if (r2 == 0)
                        return false;
                    rpt.Update($@"UPDATE {tablename} SET {colname} = 0");
                }
                // Masraf pairs, numbered from 1 and backfilled with 0 like the Iskonto pairs.
                for (var x = 0; x < masraf; x++)
                {
                    var colname = "Masraf" + (x + 1);
                    var column = table.ResultList.FirstOrDefault(c => c.COLUMN_NAME.Equals(colname));
                    if (column != null)
                        continue;
                    StringBuilder builder = new StringBuilder();
                    builder.Append("ALTER TABLE " + tablename + " ADD ");
                    builder.Append(colname + " float NULL");

                    var r1 = rpt.Save(builder.ToString()).ResultInt;
                    if (r1 == 0)
                        return false;
                    rpt.Update($@"UPDATE {tablename} SET {colname} = 0");

                    colname = "Masraf" + (x + 1) + "_Type";
                    if (table.ResultList.FirstOrDefault(c => c.COLUMN_NAME.Equals(colname)) != null)
                        continue;
                    builder = new StringBuilder();
                    builder.Append("ALTER TABLE " + tablename + " ADD ");
                    builder.Append(colname + " int NULL");

                    var r2 = rpt.Save(builder.ToString()).ResultInt;
                    if (r2 == 0)
                        return false;
                    rpt.Update($@"UPDATE {tablename} SET {colname} = 0");
                }
                #endregion

                // Reached only when every missing column was added, or when nothing was missing.
                return true;
            }
            catch(Exception ex)
            {
                LogYaz.Yaz(ex.Message, connection);
                return false;
            }
        }
        /// <summary>
        /// Tablo olustururu Query
        /// </summary>
        /// <param name="name">Tablo</param>
        /// <param name="fields">form</param>
        /// <param name="gridmaster">GridMasterEditorGoster</param>
        /// <param name="gridfields">detay</param>
        /// <param name="connection">DB ADI</param>
        /// <returns>Query</returns>
        private static string TableQuery(string name, List<OctopusItems> fields, bool gridmaster, List<TemplateDetailList> gridfields,int iskonto, int masraf, string connection)
        {
            try
            {
                // Builds the text only; CreateAndUpdateTable runs it. The connection argument is
                // used only for logging.
                StringBuilder builder = new StringBuilder();
                builder.Append("CREATE TABLE " + name + " ( ");
                builder.Append("\r");
                // The constraint name embeds the table name, so Orders gives [PK_Orders]. The
                // clustered key is the identity column UserTableID.
                string primarykey = $"CONSTRAINT [PK_{name}] PRIMARY KEY CLUSTERED (UserTableID ASC)";
                #region Ana

                // Type code 0 has no effect here, because IsIdentity true returns the
                // IDENTITY(1,1) definition before the switch. The fixed audit columns use code 6
                // for datetime and code 1 for int.
                builder.Append("UserTableID " + GetFieldType(0, 0, true) + ",");
                builder.Append("CreateDate " + GetFieldType(6, 0, false) + ",");
                builder.Append("CreateUser " + GetFieldType(1, 0, false) + ",");
                builder.Append("UpdateDate " + GetFieldType(6, 0, false) + ",");
                builder.Append("UpdateUser " + GetFieldType(1, 0, false) + ",");
                builder.Append("IntegrationID " + GetFieldType(1, 0, false) + ",");
                builder.Append("ProjectID " + GetFieldType(1, 0, false) + ",");
                builder.Append("FormTypeID " + GetFieldType(1, 0, false) + ",");
                builder.Append("LineNumber " + GetFieldType(1, 0, false) + ",");
                builder.Append("\r");
                // Form columns follow the fixed columns in list order, each ending with a comma
                // and a carriage return.
                foreach (OctopusItems p in fields)
                {
                    if (p.FieldOnlyForm == true)
                        continue;

                    if (!FieldTypeControl(p.FieldType))
                        continue;

                    // The field's FieldFormat takes part in the choice of type, so a code 3 field
                    // with format n0 becomes int NULL instead of float NULL.
                    builder.Append(p.FieldUserName + " " + GetFieldType(p.FieldType, p.FieldTableWidth, false, p.FieldFormat) + ",");
                    builder.Append("\r");
                }

                // With gridmaster true, grid columns go directly into this table, with the same
                // skips that TableColumnControl applies.
                if (gridmaster)
                {
                    foreach (var p in gridfields)
                    {
                        if (p.ColumnOnlyGrid == true)
                            continue;
                        if (fields.FirstOrDefault(r => r.FieldUserName.Equals(p.ColumnName)) != null)
                            continue;
                        builder.Append(p.ColumnName + " " + GetFieldType(p, false) + ",");
                    }
                    // IskontoN uses code 3 with no format, which maps to float NULL. IskontoN_Type
                    // uses code 1, which maps to int NULL.
                    for (var x = 0; x < iskonto; x++)
                    {
                        var colname = "Iskonto" + (x + 1);
                        builder.Append(colname + " " + GetFieldType(3, 0, false) + ",");
                        colname = "Iskonto" + (x + 1) + "_Type";
                        builder.Append(colname + " " + GetFieldType(1, 0, false) + ",");
                    }
                    // MasrafN pairs follow the same float and int mapping as the Iskonto pairs.
                    for (var x = 0; x < masraf; x++)
                    {
                        var colname = "Masraf" + (x + 1);
                        builder.Append(colname + " " + GetFieldType(3, 0, false) + ",");
                        colname = "Masraf" + (x + 1) + "_Type";
                        builder.Append(colname + " " + GetFieldType(1, 0, false) + ",");
                    }

                }
                // Drops the last character of the buffer. After grid or Iskonto/Masraf columns
                // this is their trailing comma. Otherwise it is the carriage return added after
                // the last form column, and that column's comma stays in front of the constraint
                // clause.
                builder = builder.Remove(builder.Length - 1, 1);
                builder.Append("\r");
                builder.Append(primarykey + ")");
                #endregion
                return builder.ToString();
            }
            catch (Exception ex)
            {
                // On exception the result is an empty string, which the caller passes to Save as
                // the CREATE statement.
                LogYaz.Yaz(ex.Message, connection);
                return "";
            }
        }
        /// <summary>
        /// Returns false for 24 type codes whose items get no table column; every other code,
        /// including 0 and negatives, returns true. The DDL builders and the form insert and update
        /// builders all call it, so adding a code here removes that column from table creation and
        /// from the generated INSERT and UPDATE text alike.
        /// </summary>
        private static bool FieldTypeControl(int type)
        {
            switch (type)
            {
                case 1:
                case 5:
                case 8:
                case 10:
                case 11:
                case 12:
                case 13:
                case 14:
                case 16:
                case 19:
                case 20:
                case 21:
                case 22:
                case 23:
                case 26:
                case 28:
                case 29:
                case 30:
                case 31:
                case 33:
                case 34:
                case 35:
                case 36:
                case 37:
                    return false;
                default:
                    return true;
            }
        }

        /// <summary>
        /// Detay tablo olusturan Query
        /// </summary>
        /// <param name="name">tablo</param>
        /// <param name="gridfields">detay</param>
        /// <returns>Query</returns>
        private static string TableDetailQuery(string name, List<TemplateDetailList> gridfields, int iskonto, int masraf)
        {
            // Takes no connection, so exceptions are swallowed without logging and an empty string
            // is returned.
            try
            {
                StringBuilder builder = new StringBuilder();
                builder.Append("CREATE TABLE " + name + " ( ");
                builder.Append("\r");
                // Example: name Orders_DETAIL gives [PK_Orders_DETAIL] on UserDetailTableID.
                string primarykey = $"CONSTRAINT [PK_{name}] PRIMARY KEY CLUSTERED (UserDetailTableID ASC)";
                #region Ana

                // Code 1 has no effect because IsIdentity wins. MasterTableID, IntegrationID and
                // LineNumber are plain int NULL columns, which GetNewFormQueryDetail fills from
                // masterid, 0 and linenumber.
                builder.Append("UserDetailTableID " + GetFieldType(1, 0, true) + ",");
                builder.Append("MasterTableID " + GetFieldType(1, 0, false) + ",");
                builder.Append("IntegrationID " + GetFieldType(1, 0, false) + ",");
                builder.Append("LineNumber " + GetFieldType(1, 0, false) + ",");
                builder.Append("\r");
                // Every grid column not marked ColumnOnlyGrid is added. There is no overlap check
                // against master form fields here.
                foreach (var p in gridfields)
                {
                    if (p.ColumnOnlyGrid == true)
                        continue;
                    builder.Append(p.ColumnName + " " + GetFieldType(p, false) + ",");
                }
                for (var x = 0; x < iskonto; x++)
                {
                    var colname = "Iskonto" + (x + 1);
                    builder.Append(colname + " " + GetFieldType(3, 0, false) + ",");
                    colname = "Iskonto" + (x + 1) + "_Type";
                    builder.Append(colname + " " + GetFieldType(1, 0, false) + ",");
                }
                for (var x = 0; x < masraf; x++)
                {
                    var colname = "Masraf" + (x + 1);
                    builder.Append(colname + " " + GetFieldType(3, 0, false) + ",");
                    colname = "Masraf" + (x + 1) + "_Type";
                    builder.Append(colname + " " + GetFieldType(1, 0, false) + ",");
                }
                // The character removed is a comma whenever any grid, Iskonto or Masraf column was
                // appended. With none of these it is the carriage return after LineNumber.
                builder = builder.Remove(builder.Length - 1, 1);
                builder.Append("\r");
                builder.Append(primarykey + ")");
                #endregion
                return builder.ToString();
            }
            catch (Exception)
            {
                return "";
            }
        }
        
        #region GetFieldType
        /// <summary>
        /// veri tabani uygun case döner
        /// </summary>
        /// <param name="type">türü</param>
        /// <param name="width">eni</param>
        /// <param name="IsIdentity">otomatik</param>
        /// <param name="format">biçim</param>
        /// <returns>tabloda kullanılacak deger</returns>
        private static string GetFieldType(int type, int width, bool IsIdentity, string format = "")
        {
            try
            {
                // IsIdentity wins over the type code and width, so every identity column is int
                // IDENTITY(1,1) NOT NULL.
                if (IsIdentity)
                {
                    return "int  IDENTITY(1,1) NOT NULL";
                }

                // Maps a form type code and width to a SQL Server column definition. Example: (2,
                // 100) gives nvarchar(100) COLLATE database_default NULL, so the column takes the
                // database's default collation. Unlisted codes fall to int NULL.
                switch (type)
                {
                    case 2:
                    case 8:
                        return $"nvarchar({width}) COLLATE database_default NULL";
                    case 32:
                        return $"nvarchar(max) COLLATE database_default NULL";
                    case 24:
                        return $"nvarchar(50) COLLATE database_default NULL";
                    case 3:
                    case 19:
                        // For codes 3 and 19 only the exact format n0 gives int; any other format,
                        // including empty, gives float.
                        return format == "n0" ? "int NULL" : "float NULL";
                    case 1:
                        return $"int NULL";
                    case 6:
                    case 17:
                    case 18:
                        return $"datetime NULL";
                    case 4:
                        return "bit NULL";
                    case 25:
                        return "float NULL";
                    case 7:
                    case 38:
                    case 40:
                        // Codes 7, 38 and 40 choose by format: n0 gives int, n2 gives float, and
                        // anything else gives text with the given width. For example, (7, 50, "")
                        // gives nvarchar(50).
                        switch (format)
                        {
                            case "n0":
                                return "int NULL";
                            case "n2":
                                return "float NULL";
                        }
                        return $"nvarchar({width}) COLLATE database_default NULL";
                    case 9:
                    case 39:
                        // Codes 9 and 39 become varbinary(max). ConvertToDbValue renders their
                        // values as 0x hex literals to match.
                        return $"varbinary(max) NULL";
                    default:
                        return "int NULL";
                }
            }
            catch (Exception ex)
            {
                return "int NULL";
            }
        }
        /// <summary>
        /// veri tabani uygun case döner
        /// </summary>
        /// <param name="type">türü</param>
        /// <param name="IsIdentity">otomatik</param>
        /// <returns>tabloda kullanılacak deger</returns>
        private static string GetFieldType(TemplateDetailList type, bool IsIdentity)
        {
            try
            {
                // As in the form overload, IsIdentity returns the identity definition before the
                // column type is looked at.
                if (IsIdentity)
                {
                    return "int  IDENTITY(1,1) NOT NULL";
                }

                // Uses the TemplateDetailList numbering, which differs from the form codes. Here 1
                // is text, 3 is int and 7 is bit, while in the form overload 1 is int, 2 is text
                // and 4 is bit. ColumnType must be read with the numbering of its own overload.
                switch (type.ColumnType)
                {
                    case 1:
                        // Text width comes from ColumnTableWidth. Unlisted codes fall to int NULL.
                        return $"nvarchar({type.ColumnTableWidth}) COLLATE database_default NULL";
                    case 2:
                    case 13:
                    case 19:
                    case 25:
                        return "float NULL";
                    case 3:
                        return "int NULL";
                    case 4:
                    case 5:
                    case 6:
                        return $"datetime NULL";
                    case 7:
                        return "bit NULL";

                    case 24:
                        return $"nvarchar(50) COLLATE database_default NULL";

                    default:
                        return "int NULL";
                }
            }
            catch (Exception ex)
            {
                return "int NULL";
            }
        }
        #endregion

        /// <summary>
        /// veri turune göre tabloya kaydedilecek deger.
        /// </summary>
        /// <param name="tip">Kolon Tip</param>
        /// <returns>istenilen varsayılan deger</returns>
        public static string GetDbDefaultValue(int tip)
        {
            try
            {
                // Returns a SQL literal for a form type code. It backfills newly added columns and
                // fills INSERT values for fields missing from the posted form.
                switch (tip)
                {
                    case 2:
                    case 7:
                    case 8:
                    case 32:
                    case 38:
                    case 40:
                        return "''";
                    case 24:
                        return "'#ffffff'";
                    case 6:
                    case 17:
                    case 18:
                        // Date codes get the fixed floor date built here, formatted as yyyyMMdd
                        // HH:mm:ss. This is the same floor to which ConvertToDbValue clamps
                        // earlier dates.
                        return "'" + new DateTime(1899, 12, 30).ToString("yyyyMMdd HH:mm:ss") + "'";
                    case 3:
                    case 4:
                    case 25:
                        return "0";
                    case 9:
                    case 39:
                        // 0x is an empty SQL Server binary literal, so the binary codes default to
                        // zero-length data.
                        return "0x";
                    default:
                        // Unlisted codes yield an empty string, so nothing is written into the SQL
                        // where the value would go.
                        return "";
                }
            }
            catch (Exception ex)
            {
                return "";
            }
        }
        public static string GetDbDefaultValueDetail(int tip)
        {
            try
            {
                // Counterpart for the detail numbering. 1 gives '', 4 to 6 give the floor date,
                // and 2, 3, 7, 13, 19 and 25 give 0. These are the codes the detail overload of
                // GetFieldType maps to text, dates and numbers.
                switch (tip)
                {
                    case 1:
                        return "''";
                    case 24:
                        return "'#ffffff'";
                    case 4:
                    case 5:
                    case 6:
                        return "'" + new DateTime(1899, 12, 30).ToString("yyyyMMdd HH:mm:ss") + "'";
                    case 2:
                    case 3:
                    case 7:
                    case 13:
                    case 19:
                    case 25:
                        return "0";
                    default:
                        return "";
                }
            }
            catch (Exception ex)
            {
                return "";
            }
        }
        /// <summary>
        /// content kolon turune gore varsayılan deger doner
        /// </summary>
        /// <param name="type">kolon tip</param>
        /// <returns>varsayılan deger</returns>
        private static string GetDefaultValueColumControl(string type)
        {
            try
            {
                // Keyed on the INFORMATION_SCHEMA DATA_TYPE names read from the live table, not on
                // type codes. The insert builders use it for table columns that no form item
                // covers. Matching is case-sensitive, and types not listed give an empty string.
                switch (type)
                {
                    case "nvarchar":
                    case "varchar":
                        return "''";
                    case "dateTime":
                    case "datetime":
                        return "'" + new DateTime(1899, 12, 30).ToString("yyyyMMdd HH:mm:ss") + "'";
                    case "bit":
                    case "int":
                    case "smallint":
                    case "float":
                    case "tinyint":
                        return "0";
                    case "binary":
                        return "0x";
                    default:
                        return "";
                }
            }
            catch (Exception ex)
            {
                return "";
            }
        }

        /// <summary>
        /// tabloya kaydedilecek deger düzenlendi (quert oluştururken)
        /// </summary>
        /// <param name="value">deger</param>
        /// <param name="tip">type</param>
        /// <returns>yeni deger</returns>
        public static string ConvertToDbValue(object value, int tip, string lang, bool caststring = true)
        {
            try
            {
                // A null value becomes '' for every type code, numeric and date codes included.
                if (value == null)
                    return "''";
                switch (tip)
                {
                    case 2:
                    case 7:
                    case 8:
                    case 24:
                    case 32:
                    case 38:
                    case 40:
                        // With caststring false, the trimmed text is returned with quotes doubled
                        // but without the N'...' wrapper. Example: the input it's becomes it''s,
                        // or N'it''s' when caststring is true.
                        if (!caststring)
                            return value.ToString().Trim().Replace("'", "''");
                        return $"N'{value.ToString().Trim().Replace("'", "''")}'";
                    case 6:
                        // An empty date becomes a date one day after the floor, so it passes the
                        // clamp below unchanged.
                        if (value.ToString() == "")
                            value = new DateTime(1899, 12, 31);
                        else if (value.ToString().Contains("Date"))
                        {
                            // For /Date(ms)/ text the digits are read as milliseconds and added to
                            // the base date built below. ToLongDateString keeps only the calendar
                            // date in the current culture's long format, and Convert.ToDateTime
                            // parses it back, so the time of day becomes midnight. A suffix such
                            // as an offset makes Convert.ToInt64 throw, and the catch returns an
                            // empty string.
                            value = value.ToString().Replace("/Date(", "").Replace(")/", "");
                            DateTime DateFrom = new DateTime(1970, 1, 2);
                            value = DateFrom.AddMilliseconds(Convert.ToInt64(value.ToString())).ToLongDateString();
                        }
                        // Values on or before the floor date are raised to it. The result is
                        // written in yyyyMMdd HH:mm:ss form, with quotes unless caststring is
                        // false.
                        if (!caststring)
                            return Convert.ToDateTime(Convert.ToDateTime(value) <= new DateTime(1899, 12, 30) ? new DateTime(1899, 12, 30) : value).ToString("yyyyMMdd HH:mm:ss");
                        return $"'{Convert.ToDateTime(Convert.ToDateTime(value) <= new DateTime(1899, 12, 30) ? new DateTime(1899, 12, 30) : value).ToString("yyyyMMdd HH:mm:ss")}'";
                    case 17:
                    case 18:
                        // Codes 17 and 18 follow exactly the same rules as code 6.
                        if (value.ToString() == "")
                            value = new DateTime(1899, 12, 31);
                        else if (value.ToString().Contains("Date"))
                        {
                            value = value.ToString().Replace("/Date(", "").Replace(")/", "");
                            DateTime DateFrom = new DateTime(1970, 1, 2);
                            value = DateFrom.AddMilliseconds(Convert.ToInt64(value.ToString())).ToLongDateString();
                        }
                        if (!caststring)
                            return Convert.ToDateTime(Convert.ToDateTime(value) <= new DateTime(1899, 12, 30) ? new DateTime(1899, 12, 30) : value).ToString("yyyyMMdd HH:mm:ss");
                        return $"'{Convert.ToDateTime(Convert.ToDateTime(value) <= new DateTime(1899, 12, 30) ? new DateTime(1899, 12, 30) : value).ToString("yyyyMMdd HH:mm:ss")}'";
                    case 4:
                        // Only the part before the first comma is used: true,false gives 1 and 0
                        // gives 0. The match is case-sensitive, so True matches no case and gives
                        // 0, as does any other text.
                        String[] sa = value.ToString().Split(',');
                        switch (sa[0])
                        {
                            case "false":
                            case "0":
                                return "0";
                            case "true":
                            case "1":
                                return "1";
                        }
                        return "0";
                    case 3:
                    case 25:
                        // An empty numeric value becomes 0.
                        if (value.ToString() == "")
                            value = 0;
                        // For en-US the text is passed through unchanged. Otherwise it is parsed
                        // and reformatted in the current culture, then dots are removed and commas
                        // turned into dots. Under a culture with a comma decimal separator, 1234.5
                        // formats as 1234,5 and becomes 1234.5. A userid of 7 simply gives 7.
                        return lang == "en-US" ? value.ToString() : Convert.ToDouble(value).ToString().Replace(".", "").Replace(",", ".");
                    case 9:
                    case 10:
                    case 39:
                        // The text is encoded as UTF-8 bytes and written as a hex binary literal.
                        // Example: AB is bytes 41 and 42, giving 0x4142. An empty string gives 0x.
                        value = Encoding.UTF8.GetBytes(value.ToString());
                        return "0x" + BitConverter.ToString((byte[])value).Replace("-", "");
                    default:
                        // Other codes pass value.ToString() through as is, with no quotes added.
                        return value.ToString();
                }
            }
            catch (Exception ex)
            {
                return "";
            }
        }
        public static string ConvertToDbValueDetail(object value, int tip, string lang)
        {
            try
            {
                // A null value gives '' whatever the code, as in ConvertToDbValue.
                if (value == null)
                    return "''";
                switch (tip)
                {
                    case 1:
                    case 9:
                    case 10:
                        // In the detail numbering, codes 1, 9 and 10 are text and are always
                        // wrapped as N'...' with quotes doubled. There is no caststring option.
                        return $"N'{value.ToString().Trim().Replace("'", "''")}'";
                    case 4:
                        if (value.ToString() == "")
                            value = new DateTime(1899, 12, 31);
                        else if (value.ToString().Contains("Date"))
                        {
                            value = value.ToString().Replace("/Date(", "").Replace(")/", "");
                            DateTime DateFrom = new DateTime(1970, 1, 2);
                            value = DateFrom.AddMilliseconds(Convert.ToInt64(value.ToString())).ToLongDateString();
                        }
                        // Code 4 keeps only the date. The format string writes the literal
                        // 00:00:00 instead of the hours, so any time of day is dropped after the
                        // floor clamp.
                        return $"'{Convert.ToDateTime(Convert.ToDateTime(value) <= new DateTime(1899, 12, 30) ? new DateTime(1899, 12, 30): value).ToString("yyyyMMdd 00:00:00")}'";
                    case 5:
                    case 6:
                        if (value.ToString() == "")
                            value = new DateTime(1899, 12, 31);
                        else if (value.ToString().Contains("Date"))
                        {
                            value = value.ToString().Replace("/Date(", "").Replace(")/", "");
                            DateTime DateFrom = new DateTime(1970, 1, 2);
                            value = DateFrom.AddMilliseconds(Convert.ToInt64(value.ToString())).ToLongDateString();
                        }
                        return $"'{Convert.ToDateTime(Convert.ToDateTime(value) <= new DateTime(1899, 12, 30) ? new DateTime(1899, 12, 30) : value).ToString("yyyyMMdd HH:mm:ss")}'";
                    case 7:
                        String[] sa = value.ToString().Split(',');
                        // An empty first part is treated as false. Convert.ToBoolean accepts only
                        // true or false in any letter case, so an input like 1 throws and the
                        // method returns an empty string.
                        if (sa[0] == "")
                            sa[0] = "false";
                        return Convert.ToBoolean(sa[0]) ? "1" : "0";
                    case 2:
                    case 3:
                    case 13:
                    case 14:
                    case 15:
                    case 17:
                    case 18:
                    case 19:
                        if (value.ToString() == "")
                            value = 0;
                        // Numeric detail codes get the same en-US or culture-reformatting rule as
                        // ConvertToDbValue. This list also includes 14, 15, 17 and 18, which have
                        // no numeric meaning in the form numbering.
                        return lang == "en-US" ? value.ToString() : Convert.ToDouble(value).ToString().Replace(".", "").Replace(",", ".");
                    default:
                        return value.ToString();
                }
            }
            catch (Exception ex)
            {
                return "";
            }
        }
        /// <summary>
        /// Entegrasyon verisi type göre düzenleme
        /// </summary>
        /// <param name="value">deger</param>
        /// <param name="type">type</param>
        /// <returns>sistemde kullanılacak deger</returns>
        public static object ConvertIntegrationValue(object value, string type)
        {
            try
            {
                // A null value returns the two-character string '' rather than null or a typed
                // default.
                if (value == null)
                    return "''";
                // type is compared with CLR short type names via nameof, so Int32 selects
                // Convert.ToInt32. A boxed double 3.7 becomes 4, and Convert rounds halves to
                // even, so 2.5 becomes 2. The string "3.7" throws instead, and the catch returns
                // an empty string.
                switch (type)
                {
                    case nameof(System.String):
                        return Convert.ToString(value);
                    case nameof(System.DateTime):
                        return Convert.ToDateTime(value);
                    case nameof(System.Byte):
                        return Convert.ToByte(value);
                    case nameof(System.Int16):
                        return Convert.ToInt16(value);
                    case nameof(System.Int32):
                        return Convert.ToInt32(value);
                    case nameof(System.Boolean):
                        return Convert.ToBoolean(value);
                    case nameof(System.Double):
                        return Convert.ToDouble(value);
                    default:
                        return Convert.ToString(value);
                }
            }
            catch (Exception ex)
            {
                return "";
            }
        }

        /// <summary>
        /// Form için eklemek ve guncelleme querysi.
        /// </summary>
        /// <param name="field">Form</param>
        /// <param name="form">Kayıt Edilecek Form Değerleri</param>
        /// <param name="tablename">Tabloadı</param>
        /// <param name="userid">Kayıt Eden</param>
        /// <param name="remove">Silme</param>
        /// <param name="id">guncellemede benzersiz id</param>
        /// <param name="projeid">projeid</param>
        /// <param name="formtype">formid</param>
        /// <param name="connection">db adı</param>
        /// <param name="lang">Aktif Dil</param>
        /// <param name="savedate">Kayıt Tarihi</param>
        /// <returns>Query</returns>
        public static string GetNewFormQuery(IEnumerable<OctopusItems> field, Dictionary<string, string> form, string tablename, int userid, bool remove, int id, int projeid, int formtype, string connection, string lang, DateTime savedate)
        {
            try
            {
                // remove returns a DELETE keyed only on id. The other arguments are then ignored.
                if (remove)
                    return $"DELETE FROM {tablename} where UserTableID = {id}";
                StringBuilder sql = new StringBuilder();
                StringBuilder addquery = new StringBuilder();
                // id 0 means a new row, so an INSERT is built. Any other id builds an UPDATE of
                // that UserTableID.
                if (id == 0)
                {
                    #region Insert

                    sql.Append("insert into " + tablename + " (");
                    List<string> fieldnames = new List<string>();

                    foreach (var item in field)
                    {
                        if (item.FieldOnlyForm == true)
                            continue;
                        if (!FieldTypeControl(item.FieldType))
                            continue;
                        sql.Append(item.FieldUserName + ",");
                        // Fields missing from the posted form get their type default. The column
                        // list and the value list therefore always grow together and stay the same
                        // length.
                        addquery.Append((form.ContainsKey(item.FieldName) ? ConvertToDbValue(form[item.FieldName], item.FieldType, lang) : GetDbDefaultValue(item.FieldType)) + ",");
                        fieldnames.Add(item.FieldUserName);
                    }
                    sql.Append("CreateDate,");
                    // savedate is turned into text with the current culture, then parsed back,
                    // clamped and formatted by ConvertToDbValue. Create and update stamps are
                    // taken from the same value.
                    addquery.Append(ConvertToDbValue(savedate.ToString(), 6, lang) + ",");
                    sql.Append("CreateUser,");
                    // userid goes through the numeric code 3, so 7 is written as 7.
                    addquery.Append(ConvertToDbValue(userid, 3, lang) + ",");
                    sql.Append("UpdateDate,");
                    addquery.Append(ConvertToDbValue(savedate.ToString(), 6, lang) + ",");
                    sql.Append("UpdateUser,");
                    addquery.Append(ConvertToDbValue(userid, 3, lang) + ",");
                    sql.Append("IntegrationID,");
                    addquery.Append( 0 + ",");
                    sql.Append("ProjectID,");
                    addquery.Append(projeid + ",");
                    sql.Append("FormTypeID,");
                    addquery.Append(formtype + ",");
                    // UserTableID is listed so the identity column is never given a value.
                    // LineNumber is not listed, so an existing LineNumber column is filled by the
                    // catch-all loop below with the default for its DATA_TYPE, 0 for int.
                    fieldnames.Add("UserTableID");
                    fieldnames.Add("CreateDate");
                    fieldnames.Add("CreateUser");
                    fieldnames.Add("UpdateDate");
                    fieldnames.Add("UpdateUser");
                    fieldnames.Add("IntegrationID");
                    fieldnames.Add("ProjectID");
                    fieldnames.Add("FormTypeID");
                    // Every remaining live table column that was not written above gets the
                    // default for its DATA_TYPE. This keeps the insert complete even for columns
                    // that no current form item describes.
                    var columns = DbTools.TabloAlanListesi(tablename, connection);
                    foreach (var c in columns)
                    {
                        if (!fieldnames.Contains(c.COLUMN_NAME))
                        {
                            sql.Append(c.COLUMN_NAME + ",");
                            addquery.Append(GetDefaultValueColumControl(c.DATA_TYPE) + ",");
                        }
                    }
                    // Both buffers end with a comma at this point, because the fixed columns are
                    // always appended, so removing the last character is always exact.
                    sql = sql.Remove(sql.Length - 1, 1);
                    addquery = addquery.Remove(addquery.Length - 1, 1);
                    sql.Append(") values (");
                    // SELECT SCOPE_IDENTITY() in the same batch returns the new UserTableID as the
                    // batch's result.
                    sql.Append(addquery + ") SELECT SCOPE_IDENTITY()");
                    #endregion
                }
                else
                {
                    #region Guncelleme

                    sql.Append("update " + tablename + " set ");
                    foreach (var item in field)
                    {
                        if (item.FieldOnlyForm == true)
                            continue;
                        if (!FieldTypeControl(item.FieldType))
                            continue;
                        // Only fields present in form are updated. Absent fields keep their stored
                        // values, and CreateDate and CreateUser are never changed here.
                        if (form.ContainsKey(item.FieldName))
                        {
                            var value = form[item.FieldName];
                            sql.Append(item.FieldUserName + " = " + ConvertToDbValue(value, item.FieldType, lang) + ",");
                        }
                    }
                    sql.Append("UpdateDate = " + ConvertToDbValue(savedate.ToString(), 6, lang) + ",");
                    sql.Append("UpdateUser = " + ConvertToDbValue(userid, 3, lang) + ",");
                    // form must contain IntegrationID and ProjectID keys. Otherwise the indexer
                    // throws KeyNotFoundException, which is logged, and an empty string is
                    // returned.
                    sql.Append("IntegrationID = " + ConvertToDbValue(form["IntegrationID"], 3, lang) + ",");
                    sql.Append("ProjectID = " + ConvertToDbValue(form["ProjectID"], 3, lang) + ",");
                    sql = sql.Remove(sql.Length - 1, 1);
                    // id is an int, so the WHERE clause holds only digits.
                    sql.Append($" where UserTableID = {id}");
                    #endregion
                }
                
                return sql.ToString();
            }
            catch (Exception ex)
            {
                Tools.LogYaz(ex.Message, connection, userid);
                return "";
            }
        }
        /// <summary>
        /// Detay form için eklemek ve guncelleme querysi.
        /// </summary>
        /// <param name="field">Form</param>
        /// <param name="form">Kayıt Edilecek Form Değerleri</param>
        /// <param name="tablename">Tabloadı</param>
        /// <param name="userid">Kayıt Eden</param>
        /// <param name="id">guncellemede benzersiz id</param>
        /// <param name="connection">db adı</param>
        /// <param name="lang">Aktif Dil</param>
        /// <returns>Query</returns>
        public static string GetNewFormQueryDetail(IEnumerable<TemplateDetailList> field, Dictionary<string, string> form, string tablename, int id, int masterid, int linenumber, string connection, string lang, int userid, string entdb,string idvalue)
        {
            try
            {
                StringBuilder sql = new StringBuilder();
                StringBuilder addquery = new StringBuilder();
                // The detail table name is always the given name plus _DETAIL, matching
                // TableDetailQuery.
                tablename += "_DETAIL";
                bool control = false;
                // control turns true as soon as any column has a ColumnFilterValue.
                foreach (var item in field)
                {
                    if (string.IsNullOrEmpty(item.ColumnFilterValue))
                        continue;
                    control = true;
                    break;
                }
                // With no filtered column and an empty idvalue, nothing is built and an empty
                // string is returned. Any filtered column skips the idvalue test entirely.
                if (!control)
                {
                    if (string.IsNullOrEmpty(idvalue))
                        return "";
                }
                if (id == 0)
                {
                    #region Insert

                    sql.Append("insert into " + tablename + " (");

                    // MasterTableID, IntegrationID set to 0 and LineNumber always come first.
                    // UserDetailTableID is left to its IDENTITY.
                    sql.Append("MasterTableID,");
                    addquery.Append(masterid + ",");
                    sql.Append("IntegrationID,");
                    addquery.Append(0 + ",");
                    sql.Append("LineNumber,");
                    addquery.Append(linenumber + ",");
                    foreach (var item in field)
                    {
                        if (item.ColumnOnlyGrid == true)
                            continue;
                        // Columns missing from form are left out of both lists, so they are stored
                        // as NULL.
                        if (!form.ContainsKey(item.ColumnName))
                            continue;
                        sql.Append(item.ColumnName + ",");
                        var value = form[item.ColumnName];
                        var valuer = ConvertToDbValueDetail(value, item.ColumnType, lang);
                        // A NOT NULL grid column whose converted value is '' or N'' cancels the
                        // whole row: an empty return means no statement at all.
                        if (item.ColumnNotNull)
                        {
                            if (valuer == "''" || valuer == "N''")
                                return "";
                        }
                        // ColumnFilterValue is SQL text with $P tokens. After substitution it runs
                        // through ReportService, and a first cell equal to 0 rejects the row. No
                        // rows, or any other first value, lets the row through.
                        if (!string.IsNullOrEmpty(item.ColumnFilterValue))
                        {
                            var querydata = SetFilterStringDataQuery(item.ColumnFilterValue, field, form, userid, entdb, connection, lang);
                            RecordResult result = ReportService.GetQueryDataDataTable(0, "", querydata, null, false, userid, entdb, connection);
                            if (result.ResultTable.Rows.Count > 0)
                                if (result.ResultTable.Rows[0][0].ToString() == "0")
                                    return "";
                        }
                        addquery.Append(valuer + ",");
                    }

                    // sql always ends with a comma here, at least from LineNumber. addquery also
                    // ends with one, so one character is trimmed from each.
                    sql = sql.Remove(sql.Length - 1, 1);
                    addquery = addquery.Remove(addquery.Length - 1, 1);
                    sql.Append(") values (");
                    sql.Append(addquery + ") SELECT SCOPE_IDENTITY()");
                    #endregion
                }
                else
                {
                    #region Guncelleme

                    sql.Append("update " + tablename + " set ");
                    foreach (var item in field)
                    {
                        if (item.ColumnOnlyGrid == true)
                            continue;
                        // The update reads every column that is not grid-only with the indexer, so
                        // form has to hold all of them. This differs from the insert, which skips
                        // absent keys. A missing key throws and ends in the logged empty string.
                        var value = form[item.ColumnName];
                        var valuer = ConvertToDbValueDetail(value, item.ColumnType, lang);
                        if (item.ColumnNotNull)
                        {
                            if (valuer == "''" || valuer == "N''")
                                return "";
                        }
                        if (!string.IsNullOrEmpty(item.ColumnFilterValue))
                        {
                            var querydata = SetFilterStringDataQuery(item.ColumnFilterValue, field, form, userid, entdb, connection, lang);
                            RecordResult result = ReportService.GetQueryDataDataTable(0, "", querydata, null, false, userid, entdb, connection);
                            if (result.ResultTable.Rows.Count > 0)
                                if (result.ResultTable.Rows[0][0].ToString() == "0")
                                    return "";
                        }
                        sql.Append(item.ColumnName + " = " + valuer + ",");
                    }
                    // MasterTableID and LineNumber are rewritten on every update, so a row can be
                    // moved or renumbered through these arguments.
                    sql.Append("MasterTableID = " + masterid + ",");
                    sql.Append("IntegrationID = " + ConvertToDbValueDetail(form["IntegrationID"], 3, lang) + ",");
                    sql.Append("LineNumber = " + linenumber + ",");
                    sql = sql.Remove(sql.Length - 1, 1);
                    sql.Append($" where UserDetailTableID = {id}");
                    #endregion
                }
                return sql.ToString();
            }
            catch (Exception ex)
            {
                Tools.LogYaz(ex.Message, connection, userid);
                return "";
            }
        }
        public static string SetFilterStringDataQuery(string query, IEnumerable<TemplateDetailList> field, Dictionary<string, string> form, int userid , string entdb, string connection, string lang)
        {
            // writtenQuery keeps the template from before substitution, so the return test below
            // looks at the template and not at values that were substituted into it.
            var writtenQuery = query;
            try
            {
                // The $P test is also true when the query holds only $PEntDb, $PActiveUser or
                // $PActiveLang. In that case every field is still substituted, and a field name
                // missing from form throws.
                if (query.Contains("$P"))
                {
                    foreach (var s in field)
                    {
                        // The $-terminated form is replaced first; in the other order the trailing
                        // $ would be left behind. Example: with Qty set to 5, both $PQty$ and
                        // $PQty become 5, and the value a'b becomes a''b. Quotes around the value
                        // must come from the template.
                        query = query.Replace($@"$P{s.ColumnName}$", EscapeSqlLiteral(form[s.ColumnName]));
                        query = query.Replace($@"$P{s.ColumnName}", EscapeSqlLiteral(form[s.ColumnName]));
                    }
                }
                
                if (query.Contains("$PEntDb"))
                {
                    // entdb is inserted as given, userid as its decimal digits, and lang with
                    // quotes doubled.
                    query = query.Replace($@"$PEntDb$", entdb);
                    query = query.Replace($@"$PEntDb", entdb);
                }
                if (query.Contains("$PActiveUser"))
                {
                    query = query.Replace($@"$PActiveUser$", userid.ToString());
                    query = query.Replace($@"$PActiveUser", userid.ToString());
                }
                if (query.Contains("$PActiveLang"))
                {
                    query = query.Replace($@"$PActiveLang$", EscapeSqlLiteral(lang));
                    query = query.Replace($@"$PActiveLang", EscapeSqlLiteral(lang));
                }
                if (writtenQuery.Contains("return"))
                {
                    // Called only when the template itself contains the word return. The
                    // substituted text is then passed to Tools.GetIfStateValue, and its result
                    // replaces the query.
                    query = Tools.GetIfStateValue(query, userid, connection);
                }

                return query;

            }
            catch (Exception)
            {
                // On an exception, such as a form key missing for a field, the partly substituted
                // query is returned and not the original template.
                return query;
            }
        }
        private static string EscapeSqlLiteral(string value)
        {
            // Null stays null. When a form value is null, string.Replace with a null replacement
            // removes the token from the query.
            return value?.Replace("'", "''");
        }
        public static string GetNewFormQueryMasterDetail(IEnumerable<OctopusItems> field, IEnumerable<TemplateDetailList> gridfield, Dictionary<string, string> form, string tablename, int id, int userid, int projeid, int formtype, int linenumber, string connection, string lang,string entdb, DateTime savedate)
        {
            try
            {
                StringBuilder sql = new StringBuilder();
                StringBuilder addquery = new StringBuilder();
                var fieldnames = new List<string>();
                // The live column list is fetched once and used by both branches. It decides
                // whether LineNumber is written and which leftover columns receive defaults.
                var columns = DbTools.TabloAlanListesi(tablename, connection);
                if (id == 0)
                {
                    #region Insert

                    sql.Append("insert into " + tablename + " (");

                    sql.Append("CreateDate,");
                    addquery.Append(ConvertToDbValue(savedate.ToString(), 6, lang) + ",");
                    sql.Append("CreateUser,");
                    addquery.Append(ConvertToDbValue(userid, 3, lang) + ",");
                    sql.Append("UpdateDate,");
                    addquery.Append(ConvertToDbValue(savedate.ToString(), 6, lang) + ",");
                    sql.Append("UpdateUser,");
                    addquery.Append(ConvertToDbValue(userid, 3, lang) + ",");
                    sql.Append("IntegrationID,");
                    addquery.Append(0 + ",");
                    sql.Append("ProjectID,");
                    addquery.Append(projeid + ",");
                    sql.Append("FormTypeID,");
                    addquery.Append(formtype + ",");
                    fieldnames.Add("UserTableID");
                    fieldnames.Add("CreateDate");
                    fieldnames.Add("CreateUser");
                    fieldnames.Add("UpdateDate");
                    fieldnames.Add("UpdateUser");
                    fieldnames.Add("IntegrationID");
                    fieldnames.Add("ProjectID");
                    fieldnames.Add("FormTypeID");
                    // LineNumber is written only when the master table really has that column. It
                    // is then also listed so the catch-all loop does not add it a second time.
                    if (columns.FirstOrDefault(p => p.COLUMN_NAME.Equals("LineNumber")) != null)
                    {
                        fieldnames.Add("LineNumber");
                        sql.Append("LineNumber" + ",");
                        addquery.Append(linenumber + ",");
                    }
                    foreach (var item in field)
                    {
                        if (item.FieldOnlyForm == true)
                            continue;
                        if (!FieldTypeControl(item.FieldType))
                            continue;
                        sql.Append(item.FieldUserName + ",");
                        addquery.Append((form.ContainsKey(item.FieldName) ? ConvertToDbValue(form[item.FieldName], item.FieldType, lang) : GetDbDefaultValue(item.FieldType)) + ",");
                        fieldnames.Add(item.FieldUserName);
                    }
                    // Grid values are stored as columns of the master row itself. A grid column
                    // named like a master field is skipped, so each column appears only once.
                    foreach (var item in gridfield)
                    {
                        if (item.ColumnOnlyGrid == true)
                            continue;
                        if (field.FirstOrDefault(p => p.FieldUserName.Equals(item.ColumnName)) != null)
                            continue;
                        sql.Append(item.ColumnName + ",");
                        fieldnames.Add(item.ColumnName);
                        // Unlike master fields, grid columns are read with the indexer. A missing
                        // key therefore throws, and the method returns an empty string after
                        // logging.
                        var value = form[item.ColumnName];
                        var valuer = ConvertToDbValueDetail(value, item.ColumnType, lang);
                        if (item.ColumnNotNull)
                        {
                            if (valuer == "''" || valuer == "N''")
                                return "";
                        }
                        if (!string.IsNullOrEmpty(item.ColumnFilterValue))
                        {
                            // The filter template is filled from grid columns only, not from
                            // master fields.
                            var querydata = SetFilterStringDataQuery(item.ColumnFilterValue, gridfield, form, userid, entdb, connection, lang);
                            RecordResult result = ReportService.GetQueryDataDataTable(0, "", querydata, null, false, userid, entdb,connection);
                            if (result.ResultTable.Rows.Count > 0)
                                if (result.ResultTable.Rows[0][0].ToString() == "0")
                                    return "";
                        }
                        addquery.Append(valuer + ",");
                    }

                    // Any column not yet listed, including grid-created Iskonto and Masraf
                    // columns, gets the default for its DATA_TYPE.
                    foreach (var c in columns)
                    {
                        if (!fieldnames.Contains(c.COLUMN_NAME))
                        {
                            sql.Append(c.COLUMN_NAME + ",");
                            addquery.Append(GetDefaultValueColumControl(c.DATA_TYPE) + ",");
                        }
                    }
                    sql = sql.Remove(sql.Length - 1, 1);
                    addquery = addquery.Remove(addquery.Length - 1, 1);
                    sql.Append(") values (");
                    sql.Append(addquery + ") SELECT SCOPE_IDENTITY()");
                    #endregion
                }
                else
                {
                    #region Guncelleme

                    sql.Append("update " + tablename + " set ");
                    foreach (var item in field)
                    {
                        if (item.FieldOnlyForm == true)
                            continue;
                        if (!FieldTypeControl(item.FieldType))
                            continue;
                        // Master fields absent from form keep their stored values. Grid columns
                        // below, in contrast, must be present.
                        if (!form.ContainsKey(item.FieldName))
                            continue;
                        var value = form[item.FieldName];
                        sql.Append(item.FieldUserName + " = " + ConvertToDbValue(value, item.FieldType, lang) + ",");
                    }
                    foreach (var item in gridfield)
                    {
                        if (item.ColumnOnlyGrid == true)
                            continue;
                        if (field.FirstOrDefault(p => p.FieldUserName.Equals(item.ColumnName)) != null)
                            continue;
                        var value = form[item.ColumnName];
                        var valuer = ConvertToDbValueDetail(value, item.ColumnType, lang);
                        if (item.ColumnNotNull)
                        {
                            if (valuer == "''" || valuer == "N''")
                                return "";
                        }
                        if (!string.IsNullOrEmpty(item.ColumnFilterValue))
                        {
                            var querydata = SetFilterStringDataQuery(item.ColumnFilterValue, gridfield, form, userid, entdb, connection, lang);
                            RecordResult result = ReportService.GetQueryDataDataTable(0, "", querydata, null, false, userid, entdb, connection);
                            if (result.ResultTable.Rows.Count > 0)
                                if (result.ResultTable.Rows[0][0].ToString() == "0")
                                    return "";
                        }
                        sql.Append(item.ColumnName + " = " + valuer + ",");
                    }
                    // UpdateDate here takes DateTime.Now rather than the savedate argument, which
                    // only the insert branch uses.
                    sql.Append("UpdateDate = " + ConvertToDbValue(DateTime.Now.ToString(), 6, lang) + ",");
                    sql.Append("UpdateUser = " + ConvertToDbValue(userid, 3, lang) + ",");
                    sql.Append("IntegrationID = " + ConvertToDbValue(form["IntegrationID"], 3, lang) + ",");
                    sql.Append("ProjectID = " + ConvertToDbValue(form["ProjectID"], 3, lang) + ",");
                    // Same rule as in the insert: LineNumber is set only when the table has that
                    // column.
                    if (columns.FirstOrDefault(p => p.COLUMN_NAME.Equals("LineNumber")) != null)
                    {
                        sql.Append("LineNumber = " + linenumber + ",");
                    }
                    sql = sql.Remove(sql.Length - 1, 1);
                    sql.Append($" where UserTableID = {id}");
                    #endregion
                }
                return sql.ToString();
            }
            catch (Exception ex)
            {
                Tools.LogYaz(ex.Message, connection, userid);
                return "";
            }
        }
        public static string GetNewFormRemoveDetailQuery(string tablename, int id)
        {
            // The suffix matches TableDetailQuery, and the key is UserDetailTableID rather than
            // UserTableID.
            tablename += "_DETAIL";
            return $"DELETE FROM {tablename} where UserDetailTableID = {id}";
        }
        public static string GetNewFormRemoveQuery(string tablename, int id)
        {
            // Deletes exactly one master row by its identity. Rows in the _DETAIL table are not
            // touched by this statement.
            return $"DELETE FROM {tablename} where UserTableID = {id}";
        }

        /// <summary>
        /// Entitydeki primarykeyin tuttugu deger
        /// </summary>
        /// <param name="entity">entity</param>
        /// <returns>primarykey value</returns>
        public static int GetIdentityValue(object entity)
        {
            try
            {
                // A null entity throws here, and the catch returns 0.
                Type entityType = entity.GetType();
                PropertyInfo[] pInfo = entityType.GetProperties();
                foreach (PropertyInfo pInf in pInfo)
                {

                    // Inherited attributes also count. The first property carrying PrimaryKey, in
                    // the order GetProperties returns them, gives the result.
                    object[] attributes = pInf.GetCustomAttributes(typeof(PrimaryKey), true);
                    if (attributes.Length > 0)
                    {
                        // The (int) cast unboxes, so a long or short key throws
                        // InvalidCastException and the method returns 0. This is the same value as
                        // for "no key found" or a null entity.
                        return (int)pInf.GetValue(entity);
                    }
                }
                return 0;
            }
            catch (Exception ex)
            {
                return 0;
            }
        }

        /// <summary>
        /// Replaces a binary column of a DataTable with a column of newtype that holds PNG data-URL
        /// text, at the position colorderno. It returns false when the column is absent or when
        /// adding, removing or renaming throws, and true when the type already matches or the swap
        /// finishes.
        /// </summary>
        public static bool ChangeColumnDataType(DataTable table, string columnname, int colorderno, Type newtype)
        {
            //tablo bizim tablo, oldcolumnname tipini degsitireceimiz bizim colon adimiz, newcoltype yeni tipimiz.  
            if (!table.Columns.Contains(columnname))
                return false;  //eger columnlar icerisinde tipini degistireceimiz yo varsa method cagiracagimiz yerde false donecek.  
            DataColumn oldcolumn = table.Columns[columnname];
            if (oldcolumn.DataType == newtype) return true; //zaten ayni tip gidiyoruz.  
            //Diger line lari da once yeni bir column olusturup datalari kopyaladiktan sonra eski columnu silip name ini yine verebiliriz.  
            try
            {
                // A column named temporary must not already exist, or Add throws and false is
                // returned. Hidden mapping keeps it out of the table's XML output while it holds
                // the converted values.
                DataColumn tempcolumn = new DataColumn("temporary", newtype);
                tempcolumn.ColumnMapping = MappingType.Hidden;
                table.Columns.Add(tempcolumn);
                string data;

                foreach (DataRow row in table.Rows)
                {
                    try
                    {
                        // Each cell is cast to bytes. A DBNull or non-byte cell makes the cast
                        // throw, the empty catch skips the row, and the row's new cell stays null.
                        data = Encoding.UTF8.GetString((byte[])row[columnname]);
                        // Text containing lines is rendered by GraphicsController.GetBase64Png at
                        // 200 by 200 and prefixed as a PNG data URL. Text already containing
                        // base64, is kept as is. Any other bytes are Base64-encoded raw and
                        // labelled image/png whatever their real format.
                        if (data.Contains("lines"))
                            data = "data:image/png;base64," + GraphicsController.GetBase64Png(data, 200, 200);
                        else if (!data.Contains("base64,"))
                            data = "data:image/png;base64," + Convert.ToBase64String((byte[])row[columnname]);
                        // Storing a string requires newtype to accept one. With a type such as
                        // int, the assignment throws and that row is skipped.
                        row["temporary"] = data;
                    }
                    catch
                    {
                    }
                }
                // The old column has to be removed before the rename, because a DataTable cannot
                // hold two columns with the same name.
                table.Columns.Remove(columnname);
                tempcolumn.ColumnName = columnname;
                table.Columns[columnname].SetOrdinal(colorderno); //eski column indexindeki yeriyle yeni column indexindeki yerini degistiriyoruz. b undan dolayidir ki istedigimiz column ayni yerde oldugunu gorebiliyoruz.  
            }
            catch (Exception ex)
            {
                return false;
            }
            return true;
        }


    }
}
