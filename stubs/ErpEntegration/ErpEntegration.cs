// Stand-in for the Mikro ERP integration library (ErpEntegration): the Mikro host program it talks to
// is not available on these machines. Here the ERP is the SQL Server database that Login names,
// reached through System.Data.SqlClient: each of its tables is an ERP document (an integration
// object, its id a stable number made from the table's name), the table's columns are the
// properties of the document's "Main" data set, a table named <table>_DETAIL is the "DetailViews"
// sub data set of <table>, and Save inserts the rows given to AddData and answers their new ids.
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Globalization;
using System.Linq;

namespace ErpEntegration
{
    public enum EntResultType
    {
        Success,
        /// <summary>The ERP refused the request (Login: the database could not be reached with those credentials).</summary>
        Fail,
        /// <summary>An unexpected error; Exception tells which.</summary>
        ErrorOccured
    }

    public class EntResult
    {
        public EntResultType ResultType { get; set; }

        /// <summary>Set whenever ResultType is not Success.</summary>
        public Exception Exception { get; set; }
    }

    /// <summary>The side that reaches the ERP host: here, connections to the ERP's database.</summary>
    public interface IServiceCaller
    {
        EntResult Login(string server, string database, string user, string password, bool testConnection);

        SqlConnection OpenConnection();
    }

    public interface IEntegrationService
    {
        EntResult Login(string server, string database, string user, string password, bool testConnection);

        /// <summary>The ERP documents that can be written, by name.</summary>
        IList<EntObjectInfo> GetEntegrationObjects();

        /// <summary>The document with that id, ready to take rows and save them.</summary>
        EntObject GetEntObj(int id);
    }

    public class EntObjectInfo
    {
        public int Id { get; set; }

        public string Name { get; set; }
    }

    public class EntProperty
    {
        public string Name { get; set; }

        public Type PropertyType { get; set; }
    }

    /// <summary>One saved row: SourceObject is the key given to AddData, TargetObject the row's new id.</summary>
    public class EntRecordInfo
    {
        public object SourceObject { get; set; }

        public object TargetObject { get; set; }
    }

    public interface IEntDataSet
    {
        string Name { get; }

        /// <summary>"Main", or "Main.DetailViews.&lt;table&gt;" for a sub data set.</summary>
        string FullName { get; }

        IList<EntProperty> GetProperties();

        IList<IEntDataSet> GetSubDataSets();

        /// <summary>Queues one row (column name to value) under the caller's key.</summary>
        void AddData(string sourceKey, Dictionary<string, object> values);

        /// <summary>The rows inserted by the last successful Save.</summary>
        IList<EntRecordInfo> RecordInfo();
    }

    public class EntObject
    {
        private readonly IServiceCaller caller;
        private readonly Mikro.TableDataSet main;

        internal EntObject(IServiceCaller caller, int id, string name, Mikro.TableDataSet main)
        {
            this.caller = caller;
            this.main = main;
            Id = id;
            Name = name;
        }

        public int Id { get; private set; }

        public string Name { get; private set; }

        public IList<IEntDataSet> GetDataSetList()
        {
            return new List<IEntDataSet> { main };
        }

        /// <summary>The data set with that FullName, searched through the sub data sets too; null if none.</summary>
        public IEntDataSet FindDataSet(string fullName)
        {
            return main.All().FirstOrDefault(d => d.FullName == fullName);
        }

        /// <summary>Inserts every queued row, main rows first, in one transaction.</summary>
        public EntResult Save()
        {
            try
            {
                var saved = new List<List<EntRecordInfo>>();
                using (var connection = caller.OpenConnection())
                {
                    var transaction = connection.BeginTransaction(IsolationLevel.ReadUncommitted);
                    try
                    {
                        foreach (var dataSet in main.All())
                            saved.Add(dataSet.Insert(sql => new SqlCommand(sql, connection) { Transaction = (SqlTransaction)transaction }));
                        transaction.Commit();
                    }
                    catch
                    {
                        transaction.Rollback();
                        throw;
                    }
                }
                var i = 0;
                foreach (var dataSet in main.All()) dataSet.Saved(saved[i++]);
                return new EntResult { ResultType = EntResultType.Success };
            }
            catch (Exception ex)
            {
                return new EntResult { ResultType = EntResultType.ErrorOccured, Exception = ex };
            }
        }
    }
}

namespace ErpEntegration.Mikro
{
    /// <summary>Holds the ERP database's connection string (MikroAppService of each version derives from it).</summary>
    public class SqlServiceCaller : IServiceCaller
    {
        private string connectionString;
        private Exception loginError = new InvalidOperationException("Login has not been called.");

        /// <summary>testConnection: open a connection now, so a refused login answers Fail.</summary>
        public EntResult Login(string server, string database, string user, string password, bool testConnection)
        {
            connectionString = "data source=" + server + ";database=" + database + ";uid=" + user + ";password=" + password;
            loginError = null;
            if (testConnection)
            {
                try
                {
                    using (OpenConnection())
                    {
                    }
                }
                catch (Exception ex)
                {
                    loginError = ex;
                    return new EntResult { ResultType = ex is SqlException ? EntResultType.Fail : EntResultType.ErrorOccured, Exception = ex };
                }
            }
            return new EntResult { ResultType = EntResultType.Success };
        }

        public SqlConnection OpenConnection()
        {
            if (loginError != null) throw new InvalidOperationException("Not logged in to the ERP database: " + loginError.Message, loginError);
            var connection = new SqlConnection(connectionString);
            connection.Open();
            return connection;
        }
    }

    /// <summary>The integration service over the database (MikroEntService of each version derives from it).</summary>
    public class SqlEntService : IEntegrationService
    {
        private readonly IServiceCaller caller;

        public SqlEntService(IServiceCaller caller)
        {
            this.caller = caller;
        }

        public EntResult Login(string server, string database, string user, string password, bool testConnection)
        {
            return caller.Login(server, database, user, password, testConnection);
        }

        public IList<EntObjectInfo> GetEntegrationObjects()
        {
            return TableNames().Select(name => new EntObjectInfo { Id = TableId(name), Name = name }).ToList();
        }

        public EntObject GetEntObj(int id)
        {
            var names = TableNames();
            var name = names.FirstOrDefault(n => TableId(n) == id);
            if (name == null) throw new ArgumentException("The ERP database has no document with id " + id + ".");
            return new EntObject(caller, id, name, new TableDataSet(caller, name, "Main", "Main", names));
        }

        private List<string> TableNames()
        {
            var names = new List<string>();
            using (var connection = caller.OpenConnection())
            {
                var reader = new SqlCommand("select name from sys.tables", connection).ExecuteReader();
                while (reader.Read()) names.Add(Convert.ToString(reader[0], CultureInfo.InvariantCulture));
                reader.Close();
            }
            return names.OrderBy(n => n, StringComparer.OrdinalIgnoreCase).ToList();
        }

        /// <summary>A number made from the table's name alone, so a document keeps its id when tables are added.</summary>
        private static int TableId(string name)
        {
            unchecked
            {
                var hash = 17;
                foreach (var c in name.ToUpperInvariant()) hash = hash * 31 + c;
                return hash & 0x7FFFFFFF;
            }
        }
    }

    /// <summary>One table as a data set.</summary>
    internal class TableDataSet : IEntDataSet
    {
        private readonly IServiceCaller caller;
        private readonly string table;
        private readonly List<TableDataSet> subDataSets;
        private List<KeyValuePair<string, Dictionary<string, object>>> pending = new List<KeyValuePair<string, Dictionary<string, object>>>();
        private List<EntRecordInfo> saved = new List<EntRecordInfo>();

        internal TableDataSet(IServiceCaller caller, string table, string name, string fullName, List<string> allTables)
        {
            this.caller = caller;
            this.table = table;
            Name = name;
            FullName = fullName;
            subDataSets = allTables.Where(t => string.Equals(t, table + "_DETAIL", StringComparison.OrdinalIgnoreCase))
                .Select(t => new TableDataSet(caller, t, t, fullName + ".DetailViews." + t, allTables)).ToList();
        }

        public string Name { get; private set; }

        public string FullName { get; private set; }

        public IList<EntProperty> GetProperties()
        {
            var properties = new List<EntProperty>();
            using (var connection = caller.OpenConnection())
            {
                var reader = new SqlCommand("select COLUMN_NAME, DATA_TYPE from INFORMATION_SCHEMA.COLUMNS where TABLE_NAME = '" + table.Replace("'", "''") + "'", connection).ExecuteReader();
                while (reader.Read())
                    properties.Add(new EntProperty { Name = Convert.ToString(reader[0], CultureInfo.InvariantCulture), PropertyType = ClrType(Convert.ToString(reader[1], CultureInfo.InvariantCulture)) });
                reader.Close();
            }
            return properties;
        }

        public IList<IEntDataSet> GetSubDataSets()
        {
            return subDataSets.Cast<IEntDataSet>().ToList();
        }

        public void AddData(string sourceKey, Dictionary<string, object> values)
        {
            pending.Add(new KeyValuePair<string, Dictionary<string, object>>(sourceKey, new Dictionary<string, object>(values)));
        }

        public IList<EntRecordInfo> RecordInfo()
        {
            return saved;
        }

        /// <summary>This data set and its sub data sets, depth first.</summary>
        internal IEnumerable<TableDataSet> All()
        {
            return new[] { this }.Concat(subDataSets.SelectMany(d => d.All()));
        }

        /// <summary>Inserts the queued rows through commands made by newCommand; answers them with their new ids.</summary>
        internal List<EntRecordInfo> Insert(Func<string, SqlCommand> newCommand)
        {
            var records = new List<EntRecordInfo>();
            foreach (var row in pending)
            {
                var columns = row.Value.Keys.ToList();
                var command = newCommand("insert into " + Bracket(table) + " (" + string.Join(",", columns.Select(Bracket)) + ") values (" +
                                         string.Join(",", columns.Select((c, i) => "@p" + i)) + ") SELECT SCOPE_IDENTITY()");
                for (var i = 0; i < columns.Count; i++)
                    command.Parameters.Add(new SqlParameter { ParameterName = "@p" + i, Value = row.Value[columns[i]] ?? DBNull.Value });
                var id = command.ExecuteScalar();
                records.Add(new EntRecordInfo { SourceObject = row.Key, TargetObject = id == null || id is DBNull ? 0 : Convert.ToInt32(id, CultureInfo.InvariantCulture) });
            }
            return records;
        }

        /// <summary>After the commit: the inserted rows become RecordInfo and the queue empties.</summary>
        internal void Saved(List<EntRecordInfo> records)
        {
            saved = records;
            pending = new List<KeyValuePair<string, Dictionary<string, object>>>();
        }

        private static string Bracket(string name)
        {
            return "[" + name.Replace("]", "]]") + "]";
        }

        private static Type ClrType(string sqlType)
        {
            switch (sqlType.ToLowerInvariant())
            {
                case "int": return typeof(int);
                case "smallint": return typeof(short);
                case "tinyint": return typeof(byte);
                case "bigint": return typeof(long);
                case "bit": return typeof(bool);
                case "float": return typeof(double);
                case "real": return typeof(float);
                case "decimal": case "numeric": case "money": case "smallmoney": return typeof(decimal);
                case "date": case "datetime": case "datetime2": case "smalldatetime": return typeof(DateTime);
                case "uniqueidentifier": return typeof(Guid);
                case "binary": case "varbinary": case "image": case "timestamp": return typeof(byte[]);
                default: return typeof(string);
            }
        }
    }
}
