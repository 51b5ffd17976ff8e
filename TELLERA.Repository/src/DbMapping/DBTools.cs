/*
 * Creates a SQL Server database and its tables from entity classes found by reflection, and adds
 * any columns an existing table lacks. ControlAndCreateDb drives the flow: it checks sys.databases
 * and creates the database if it is missing. Then, for each marked entity type, it either builds
 * the table from TableQuery or compares the type's properties with INFORMATION_SCHEMA.COLUMNS.
 * Column types come from each entity's static non-public DbMap list through GetTyp, and the same
 * attribute filters decide which properties become columns on both paths. Missing columns go
 * through TableColumnCreate, which alters the table and then calls ColumnDefaultValueUpdate to
 * fill existing rows. Most methods catch their own exceptions, log the message through LogYaz.Yaz
 * and return false or an empty value rather than throwing.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using TELLERA.Repository.Attributes;
using TELLERA.Repository.Classes;

namespace TELLERA.Repository.DbMapping
{
    public class DbTools
    {
        /// <summary>
        /// Returns true only when the database exists or was created and every selected table was
        /// created or brought up to date; it stops at the first table that fails.
        /// </summary>
        public static bool ControlAndCreateDb(string dbname, Assembly asm, string entityname, string connection)
        {
            try
            {
                // The flag is read before creation, so a database created in this call skips the
                // per-table existence and column checks and has every table created directly.
                bool dbExists = DbControl(dbname, connection);
                if (!dbExists)
                {
                    DbCreate(dbname, connection);
                }

                foreach (var type in asm.GetTypes())
                {
                    // A type is taken only if its namespace contains entityname, it carries
                    // TableProperty, and that attribute has IsDbCreate set.
                    if (string.IsNullOrEmpty(type.Namespace))
                        continue;
                    if (!type.Namespace.Contains(entityname))
                        continue;
                    if (!(type.GetCustomAttributes(typeof(TableProperty), true).Length > 0))
                        continue;

                    TableProperty attribute = type.GetCustomAttributes(typeof(TableProperty), true)[0] as TableProperty;
                    if (!attribute.IsDbCreate)
                        continue;
                    if (dbExists)
                    {
                        if (!TableControl(type, dbname, connection))
                        {
                            if (!TableCreate(type, dbname, "", connection))
                                return false;
                        }
                        else
                        {
                            // Passing true makes missing columns get added rather than only
                            // detected. The columns are read and added in dbname itself.
                            if (!TableColumnControl(type, true, "", new SqlConnectionStringBuilder(connection) { InitialCatalog = dbname }.ConnectionString))
                                return false;
                        }
                    }
                    else
                    {
                        // A new database holds no tables yet, so each table is created without
                        // checking.
                        if (!TableCreate(type, dbname, "", connection))
                            return false;
                    }
                }

                return true;
            }
            catch (Exception ex)
            {
                // Any exception, including one from reflection over the assembly, is logged and
                // reported as false.
                LogYaz.Yaz(ex.Message, connection);
                return false;
            }
        }

        /// <summary>
        /// Doubles single quotes so the value can sit inside a SQL string literal, for example a'b
        /// becomes a''b; null becomes an empty string.
        /// </summary>
        private static string SqlText(string value)
        {
            return (value ?? "").Replace("'", "''");
        }

        /// <summary>
        /// Wraps a name in square brackets and doubles any closing bracket, so a]b becomes [a]]b].
        /// </summary>
        public static string SqlName(string name)
        {
            return "[" + (name ?? "").Replace("]", "]]") + "]";
        }

        /// <summary>
        /// Builds the SQL column type for a property from the entity's DbMap entry with the same
        /// name. IsDbNull true yields NOT NULL, and Length -1 yields max.
        /// </summary>
        private static string GetTyp(Type type, PropertyInfo cp)
        {
            try
            {
                MethodInfo method = type.GetMethod("DbMap", BindingFlags.Static | BindingFlags.NonPublic);
                IList<MapList> map = (IList<MapList>)method.Invoke(null, null);
                // A property with no DbMap entry falls back to a default MapList, which gives a
                // NULL column.
                var datamap = map.FirstOrDefault(c => c.ColumnName.Equals(cp.Name)) ?? new MapList();

                string typeName = cp.PropertyType.FullName;
                // Nullable value types are mapped by their underlying type, so int? is treated as
                // System.Int32.
                if (cp.PropertyType.IsGenericType && cp.PropertyType.GetGenericTypeDefinition() == typeof(Nullable<>))
                {
                    typeName = cp.PropertyType.GetGenericArguments()[0].FullName;
                }
                switch (typeName)
                {
                    case "System.String":
                        // Example: Length 50 with IsDbNull true gives nvarchar(50) NOT NULL, and
                        // Length -1 with IsDbNull false gives nvarchar(max) NULL.
                        return "nvarchar(" + (datamap.Length != -1 ? datamap.Length.ToString() : "max") + ")" + (datamap.IsDbNull ? " NOT NULL" : " NULL");
                    case "System.Int32":
                        return "int " + (datamap.IsIdentity ? " IDENTITY(1,1)" : "") + (datamap.IsDbNull ? " NOT NULL" : " NULL");
                    case "System.DateTime":
                        return "datetime" + (datamap.IsDbNull ? " NOT NULL" : " NULL");
                    case "System.Boolean":
                        return "bit" + (datamap.IsDbNull ? " NOT NULL" : " NULL");
                    case "System.Double":
                        return "float" + (datamap.IsDbNull ? " NOT NULL" : " NULL");
                    case "System.Byte[]":
                        return "varbinary(" + (datamap.Length != -1 ? datamap.Length.ToString() : "max") + ")" + (datamap.IsDbNull ? " NOT NULL" : " NULL");
                    // Unlisted types become a plain int with no nullability clause.
                    default:
                        return "int";
                }
            }
            catch (Exception)
            {
                // A missing DbMap method makes Invoke fail, which also ends here as int.
                return "int";
            }
        }
        public static bool DbCreate(string dbname, string connection)
        {
            try
            {
                SqlConnection conn =new SqlConnection();
                conn.ConnectionString = connection;
                // For dbname Shop this sends Create Database [Shop] over the given server
                // connection.
                SqlCommand command = new SqlCommand("Create Database " + SqlName(dbname), conn);
                conn.Open();
                int result = command.ExecuteNonQuery();
                conn.Close();

                return result > 0;
            }
            catch (Exception ex)
            {
                LogYaz.Yaz(ex.Message, connection);
                return false;
            }
        }


        /// <summary>
        /// Counts rows in sys.databases with that name. Errors are logged and return false, the
        /// same answer as a missing database.
        /// </summary>
        public static bool DbControl(string dbname, string connectionstring)
        {
            try
            {
                Repository<DefaultClass> _repository = new Repository<DefaultClass>(connectionstring, DbProvider.ProviderType.SqlClient);
                string sqlquery = "select COUNT(*) from sys.databases where name = '" + SqlText(dbname) + "'";

                int count = _repository.GetByInt(sqlquery, true).ResultInt;
                return count > 0;
            }
            catch (Exception ex)
            {
                LogYaz.Yaz(ex.Message, connectionstring);
                return false;
            }
        }
        /// <summary>
        /// Checks for the table by name in whichever database the connection string points at.
        /// </summary>
        public static bool TableControl(string tablename, string connectionstring)
        {
            try
            {
                Repository<DefaultClass> _repository = new Repository<DefaultClass>(connectionstring, DbProvider.ProviderType.SqlClient);
                string sqlquery = "select COUNT(*) from  sys.tables WItH (NOLOCK) where name = '" + SqlText(tablename) + "'";

                int count = _repository.GetByInt(sqlquery, true).ResultInt;
                return count > 0;
            }
            catch (Exception ex)
            {
                LogYaz.Yaz("Table_Control_" + ex.Message, connectionstring);
                return false;
            }
        }
        /// <summary>
        /// Checks for the entity's table inside dbname, even when the connection string names
        /// another database.
        /// </summary>
        public static bool TableControl(Type type, string dbname, string connectionstring)
        {
            try
            {
                // A type without TableProperty throws here, which the catch turns into false.
                TableProperty Attribute = type.GetCustomAttributes(typeof(TableProperty), true)[0] as TableProperty;
                Repository<DefaultClass> _repository = new Repository<DefaultClass>(connectionstring, DbProvider.ProviderType.SqlClient);

                _repository.dbprovider.dbConnection.Open();
                // The connection is switched to dbname first because sys.tables only lists tables
                // of the current database.
                _repository.dbprovider.dbConnection.ChangeDatabase(dbname);
                string sqlquery = "select COUNT(*) from  sys.tables WItH (NOLOCK) where name = '" + Attribute.Name + "'";

                int count = _repository.GetByInt(sqlquery, true).ResultInt;
                return count > 0;
            }
            catch (Exception ex)
            {
                LogYaz.Yaz("Table_Control_" + ex.Message, connectionstring);
                return false;
            }

        }
        /// <summary>
        /// Returns the CREATE TABLE text for an entity, or an empty string if the type has no DbMap
        /// method or building fails.
        /// </summary>
        public static string TableQuery(Type type, string MikroDBName, string connectionstring)
        {
            try
            {


                TableProperty Attribute = type.GetCustomAttributes(typeof(TableProperty), true)[0] as TableProperty;
                // With MikroTable set, MikroDBName X and Name T, the target becomes X.dbo.T;
                // otherwise it is just T.
                string commandtable = Attribute.MikroTable ? MikroDBName + ".dbo." + Attribute.Name : Attribute.Name;

                StringBuilder cmd = new StringBuilder();
                cmd.Append("CREATE TABLE " + commandtable + " ( ");
                cmd.Append("\r");
                string primaryKeyConstraint = "";

                MethodInfo method = type.GetMethod("DbMap", BindingFlags.Static | BindingFlags.NonPublic);


                if (method == null)
                    return "";


                IList<MapList> map = (IList<MapList>)method.Invoke(null, null);


                foreach (PropertyInfo cp in type.GetProperties())
                {
                    // Properties marked VisibleFalse, Select_Only or RowState are not stored as
                    // columns; TableColumnControl applies the same three filters.
                    if (cp.GetCustomAttributes(typeof(VisibleFalse), true).Length > 0)
                        continue;

                    if (cp.GetCustomAttributes(typeof(Select_Only), true).Length > 0)
                        continue;
                    if (cp.GetCustomAttributes(typeof(RowState), true).Length > 0)
                        continue;

                    // Only a DbMap entry flagged as primary key and matching this property's name
                    // is found.
                    MapList datamap = map.FirstOrDefault(c => c.IsPrimaryKey.Equals(true) && c.ColumnName == cp.Name);

                    if (datamap != null)
                    {
                        // Only the first primary-key property found becomes the clustered
                        // PK_<Name> constraint.
                        if (string.IsNullOrEmpty(primaryKeyConstraint) && datamap.IsPrimaryKey)
                            primaryKeyConstraint = " CONSTRAINT [PK_" + Attribute.Name + "] PRIMARY KEY CLUSTERED (" + cp.Name + " ASC)";
                    }



                    cmd.Append(cp.Name + " " + GetTyp(type, cp) + ",");
                    cmd.Append("\r");
                }
                // This strips the final carriage return, not the comma. The last column's comma is
                // kept and separates the column list from the constraint clause.
                cmd = cmd.Remove(cmd.Length - 1, 1);
                cmd.Append("\r");
                cmd.Append(primaryKeyConstraint + ")");
                return cmd.ToString();

            }
            catch (Exception ex)
            {
                TELLERA.Repository.Classes.LogYaz.Yaz(ex.Message, connectionstring);
                return "";
            }
        }

        /// <summary>
        /// Creates the entity's table inside dbname. A zero ResultInt from Save counts as failure.
        /// </summary>
        public static bool TableCreate(Type type, string dbname, string MikroDBName, string connectionstring)
        {
            try
            {

                Repository<DefaultClass> _repository = new Repository<DefaultClass>(connectionstring, DbProvider.ProviderType.SqlClient);

                _repository.dbprovider.dbConnection.Open();
                _repository.dbprovider.dbConnection.ChangeDatabase(dbname);

                int result = _repository.Save(TableQuery(type, MikroDBName, connectionstring), true).ResultInt;

                return result == 0 ? false : true;
            }
              catch (Exception ex)
            {
                LogYaz.Yaz(ex.Message, connectionstring);
                return false;
            }
        }
        /// <summary>
        /// Lists the entity's properties that have no matching column in the table. When create is
        /// true it adds them, and true means the table is complete. When create is false, true
        /// means at least one column is missing.
        /// </summary>
        public static bool TableColumnControl(Type type, bool create, string MikroDBName, string connectionstring)
        {
            try
            {
                TableProperty Attribute = type.GetCustomAttributes(typeof(TableProperty), true)[0] as TableProperty;
                Repository<TableColumnList> repository = new Repository<TableColumnList>(connectionstring, DbProvider.ProviderType.SqlClient);
                // For a MikroTable, the schema view is read from MikroDBName, so the lookup runs
                // against that database.
                string query = "select COLUMN_NAME,DATA_TYPE  from " + (Attribute.MikroTable ? MikroDBName + "." : "") + "INFORMATION_SCHEMA.COLUMNS WITH (NOLOCK) where TABLE_NAME = '" + Attribute.Name + "'";

                var data = repository.GetAll(query, "");

                if (data == null)
                    return false;

               
                IList<AlterColums> list = new List<AlterColums>();

                foreach (PropertyInfo p in type.GetProperties())
                {
                    if (p.GetCustomAttributes(typeof(VisibleFalse), true).Length > 0)
                        continue;

                    if (p.GetCustomAttributes(typeof(Select_Only), true).Length > 0)
                        continue;
                    if (p.GetCustomAttributes(typeof(RowState), true).Length > 0)
                        continue;


                    // Column names are compared with the default string Equals, which is
                    // case-sensitive.
                    var Column = data.ResultList.FirstOrDefault(c => c.COLUMN_NAME.Equals(p.Name));
                    if (Column != null)
                        continue;

                    string commandtable = Attribute.MikroTable ? MikroDBName + ".dbo." + Attribute.Name : Attribute.Name;

                    list.Add(new AlterColums
                    {
                        TableName = commandtable,
                        ColumnName = p.Name,
                        ColumnType = GetTyp(type, p),
                        Islem = "ADD",
                        Type= p.PropertyType.ToString()
                    });
                }

                // Trace with create false: missing columns return true, none missing returns
                // false. Trace with create true: a failed add returns false, and everything else
                // reaches the final return as true.
                if (list.Count > 0)
                {
                    if (create)
                    {
                        //tablodaki Colum oluşturma
                        if (!TableColumnCreate(type, list, connectionstring))
                            return false;
                    }
                    else
                    {
                        return true;
                    }
                }

                return create;

            }
            catch (Exception ex)
            {
                LogYaz.Yaz(ex.Message, connectionstring);
                return false;
            }
        }
        /// <summary>
        /// Sends a single ALTER TABLE ... ADD with every missing column, then fills the new columns
        /// in existing rows. A NOT NULL column takes its fill value as DEFAULT, so that it can be
        /// added to a table that already holds rows.
        /// </summary>
        private static bool TableColumnCreate(Type type, IList<AlterColums> clist, string connectionstring)
        {
            try
            {
                StringBuilder cmd = new StringBuilder();
                // All columns share one ALTER TABLE ... ADD, using the table and operation of the
                // first entry. Callers must pass a non-empty list.
                cmd.Append("ALTER TABLE " + clist[0].TableName + " " + clist[0].Islem + " ");
                foreach (AlterColums item in clist)
                {
                    // Example: a NOT NULL string of length 20 becomes Name nvarchar(20) NOT NULL
                    // DEFAULT ''. Identity columns get no DEFAULT because SQL Server does not
                    // allow one on them.
                    cmd.Append(item.ColumnName + " " + item.ColumnType + (item.ColumnType.EndsWith(" NOT NULL") && !item.ColumnType.Contains("IDENTITY") ? " DEFAULT " + ConvertToDbValue(item.Type) : "") + ",");
                }
                Repository<DefaultClass> repository = new Repository<DefaultClass>(connectionstring, DbProvider.ProviderType.SqlClient);
                cmd = cmd.Remove(cmd.Length - 1, 1);
                int result = repository.Save(cmd.ToString(), true).ResultInt;
               
                // Existing rows are filled only when the ALTER reported a nonzero result.
                return result == 0 ? false : ColumnDefaultValueUpdate(type, clist, "", connectionstring);
            }
            catch (Exception ex)
            {
                LogYaz.Yaz(ex.Message, connectionstring);
                return false;
            }

        }

        /// <summary>
        /// tabloya yeni eklenen defeault değerleri groble datatype göre update ediyor
        /// </summary>
        private static bool ColumnDefaultValueUpdate(Type type, IList<AlterColums> clist, string MikroDBName, string connectionstring)
        {
            try
            {
                TableProperty Attribute = type.GetCustomAttributes(typeof(TableProperty), true)[0] as TableProperty;
                string toptable = Attribute.MikroTable ? MikroDBName + ".dbo." : "";
                Repository<TableColumnList> repository = new Repository<TableColumnList>(connectionstring, DbProvider.ProviderType.SqlClient);
                // An empty table needs no fill, so it counts as success.
                int Db_Count = repository.GetByInt("Select count(*) from " + toptable + Attribute.Name, true).ResultInt;
                if (Db_Count == 0)
                    return true;

                StringBuilder cmd = new StringBuilder();
                // The UPDATE has no WHERE clause, so every row gets the fill value of every newly
                // added column.
                cmd.Append("UPDATE " + clist[0].TableName + " set ");
                foreach (AlterColums item in clist)
                {
                    cmd.Append(item.ColumnName + " = " + ConvertToDbValue(item.Type) + ",");
                }
                cmd = cmd.Remove(cmd.Length - 1, 1);
                Repository<DefaultClass> repository2 = new Repository<DefaultClass>(connectionstring, DbProvider.ProviderType.SqlClient);
                int result = repository2.Save(cmd.ToString(), true).ResultInt;

                // Success means at least one row was updated.
                return result > 0;
            }
            catch (Exception ex)
            {
                LogYaz.Yaz(ex.Message, connectionstring);
                return false;
            }
        }
        /// <summary>
        /// Maps a .NET type name, as produced by Type.ToString, to the SQL literal used for DEFAULT
        /// and fill values. Byte arrays get the empty binary literal 0x, and unknown names get an
        /// empty string literal.
        /// </summary>
        private static string ConvertToDbValue(string value)
        {
            try
            {
                switch (value)
                {
                    case "System.String":
                        return "''";
                    case "System.DateTime":
                        // A fixed date is written with invariant culture in yyyyMMdd HH:mm:ss
                        // form, so the text does not depend on the thread culture.
                        return "'" + new DateTime(1899, 12, 30).ToString("yyyyMMdd HH:mm:ss", CultureInfo.InvariantCulture) + "'";
                    case "System.Boolean":
                        return "0";
                    case "System.Int32":
                        return "0";
                    case "System.Double":
                        return "0";
                    case "System.Byte[]":
                        return "0x";
                    default:
                        return "''";
                }
            }
            catch (Exception)
            {
                return "";
            }
        }
        /// <summary>
        /// Returns the column names and data types of a table in the connection's database, or an
        /// empty list on any error without logging it.
        /// </summary>
        public static IList<TableColumnListRpt> TabloAlanListesi(string tablename, string connectionstring)
        {
            try
            {
                Repository<TableColumnListRpt> repository = new Repository<TableColumnListRpt>(connectionstring, DbProvider.ProviderType.SqlClient);
                string query = "select COLUMN_NAME,DATA_TYPE  from INFORMATION_SCHEMA.COLUMNS WITH (NOLOCK) where TABLE_NAME = '" + SqlText(tablename) + "'";
                return repository.GetAll(query, "").ResultList;
            }
            catch (Exception)
            {
                return new List<TableColumnListRpt>();
            }
        }
    }
}
