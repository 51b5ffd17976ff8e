// Stand-in for System.Data.SqlClient over SQLite (Mono.Data.Sqlite), for this project's runs on
// machines without SQL Server. Own code, written from the callers: one SQLite file per database,
// shared by every connection to it in the process, with results read in full and typed as SQL
// Server would type them. The T-SQL rewriting is in TSql.cs.
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Mono.Data.Sqlite;

namespace System.Data.SqlClient
{
    internal sealed partial class SqliteDb
    {
        internal sealed class Result
        {
            internal static readonly Result None = new Result { Names = new string[0], Types = new Type[0] };
            internal string[] Names;
            internal Type[] Types;
            internal List<object[]> Rows = new List<object[]>();
        }
        internal sealed class Batch
        {
            internal readonly List<Result> Sets = new List<Result>();
            internal int Affected = -1;
            internal long? LastId;
        }

        const string Ext = ".db";
        static readonly Dictionary<string, SqliteDb> open = new Dictionary<string, SqliteDb>();
        static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
        internal readonly string Folder, Name, File;
        readonly List<SqlTransaction> txs = new List<SqlTransaction>();
        readonly HashSet<string> attached = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        SqliteConnection conn;
        int savepoints;

        SqliteDb(string folder, string file) { Folder = folder; File = file; Name = Path.GetFileNameWithoutExtension(file); }

        internal static bool Eq(string a, string b) => string.Equals(a, b, StringComparison.OrdinalIgnoreCase);
        internal static string DbName(string name) => string.IsNullOrEmpty(name) ? "master" : name;
        static string Folder_(string dataSource)
        {
            var d = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, FixPath(dataSource ?? ""));
            Directory.CreateDirectory(d);
            return Path.GetFullPath(d);
        }
        static string FixPath(string p) => Path.DirectorySeparatorChar == '/' ? p.Replace('\\', '/') : p;
        /// <summary>The file of a database in a folder; names match case-insensitively as SQL Server's do.</summary>
        internal static string FileOf(string folder, string name) =>
            Directory.GetFiles(folder, "*" + Ext).FirstOrDefault(f => Eq(Path.GetFileNameWithoutExtension(f), name)) ?? Path.Combine(folder, name + Ext);
        /// <summary>
        /// Only master and the database files in the folder are listed, while SQL Server also
        /// always has tempdb, model and msdb.
        /// </summary>
        internal static IEnumerable<string> Databases(string folder) =>
            new[] { "master" }.Concat(Directory.GetFiles(folder, "*" + Ext).Select(Path.GetFileNameWithoutExtension).Where(n => !Eq(n, "master")).OrderBy(n => n, StringComparer.OrdinalIgnoreCase));

        internal static SqliteDb Get(string dataSource, string name)
        {
            name = DbName(name);
            var folder = Folder_(dataSource);
            var file = FileOf(folder, name);
            lock (open)
            {
                if (open.TryGetValue(file, out var db)) return db;
                if (!IO.File.Exists(file) && !Eq(name, "master"))
                    throw new SqlException("Cannot open database \"" + name + "\" requested by the login. The login failed.");
                return open[file] = new SqliteDb(folder, file);
            }
        }

        SqliteConnection Conn
        {
            get
            {
                if (conn != null) return conn;
                // Enlist=N: the shared connection keeps its own transactions and joins no caller's ambient one.
                conn = new SqliteConnection("Data Source=" + File + ";Version=3;Enlist=N");
                conn.Open();
                NonQuery("PRAGMA busy_timeout = 10000");
                return conn;
            }
        }

        int NonQuery(string sql)
        {
            using (var c = Conn.CreateCommand()) { c.CommandText = sql; return c.ExecuteNonQuery(); }
        }

        // Transactions: each SqlTransaction is a SAVEPOINT on the shared connection (the first one opens
        // the SQLite transaction). A savepoint is released only when every later one has finished, so
        // that committing one transaction does not commit or break another that is still open.
        internal void Begin(SqlTransaction t)
        {
            lock (this)
            {
                t.Savepoint = "sp" + (++savepoints);
                NonQuery("SAVEPOINT " + t.Savepoint);
                txs.Add(t);
            }
        }

        internal void End(SqlTransaction t, bool commit)
        {
            lock (this)
            {
                int i = txs.IndexOf(t);
                t.Done = true;
                if (i < 0) return;
                if (!commit && t.Savepoint != null)
                {
                    NonQuery("ROLLBACK TO " + t.Savepoint);
                    // Because every SqlConnection to a database shares this one SQLite connection,
                    // rolling back also undoes any transaction begun after this one, even on
                    // another connection. Uncommitted writes are also seen by all connections,
                    // whereas SQL Server keeps each connection's transaction apart.
                    for (int j = i + 1; j < txs.Count; j++) txs[j].Savepoint = null; // cancelled by SQLite
                }
                while (txs.Count > 0 && txs[txs.Count - 1].Done)
                {
                    var last = txs[txs.Count - 1];
                    txs.RemoveAt(txs.Count - 1);
                    if (last.Savepoint != null) NonQuery("RELEASE " + last.Savepoint);
                }
            }
        }

        internal Batch Execute(SqlConnection cn, string sql, List<SqlParameter> ps)
        {
            lock (this)
            {
                var b = new Batch();
                try
                {
                    foreach (var st in Split(Lex(sql))) Run(cn, st, ps, b);
                }
                catch (SqliteException e) { throw new SqlException(e.Message.Replace("SQLite error", "").Trim(), e); }
                return b;
            }
        }

        Result Query(string sql, List<SqlParameter> ps, Batch b, bool dml, bool rows = true)
        {
            using (var c = Conn.CreateCommand())
            {
                c.CommandText = sql;
                foreach (var p in ps)
                {
                    var name = (p.ParameterName.StartsWith("@") ? p.ParameterName : "@" + p.ParameterName).ToLowerInvariant();
                    if (sql.IndexOf(name, StringComparison.OrdinalIgnoreCase) >= 0) c.Parameters.Add(new SqliteParameter(name, ToDb(p.Value)));
                }
                Result res = null;
                using (var r = c.ExecuteReader())
                    if (r.FieldCount > 0) res = Read(r, rows);
                if (dml)
                {
                    c.Parameters.Clear();
                    c.CommandText = "SELECT changes(), last_insert_rowid()";
                    using (var r = c.ExecuteReader())
                    {
                        r.Read();
                        b.Affected = Math.Max(b.Affected, 0) + Convert.ToInt32(r.GetValue(0));
                        if (sql.TrimStart().StartsWith("INSERT", StringComparison.OrdinalIgnoreCase)) b.LastId = Convert.ToInt64(r.GetValue(1));
                    }
                }
                return res;
            }
        }

        static object ToDb(object v)
        {
            switch (v)
            {
                // A parameter whose Value is null is sent as NULL here, whereas SqlClient treats a
                // null Value (as opposed to DBNull) as a parameter that was not supplied.
                case null: return DBNull.Value;
                case DateTime d: return d.ToString(d.Millisecond == 0 ? "yyyy-MM-dd HH:mm:ss" : "yyyy-MM-dd HH:mm:ss.fff", Inv); // as the rewritten literals
                case bool x: return x ? 1 : 0;
                // Decimals reach SQLite as double, so digits beyond a double's precision are lost,
                // while SQL Server keeps decimal values exact.
                case decimal m: return (double)m;
                case Guid g: return g.ToString();
                case Enum e: return Convert.ToInt64(e);
                default: return v;
            }
        }

        static Result Read(SqliteDataReader r, bool rows)
        {
            int n = r.FieldCount;
            var res = new Result { Names = new string[n], Types = new Type[n] };
            for (int i = 0; i < n; i++)
            {
                var name = r.GetName(i); // SQLite names an expression by its text, SQL Server leaves it unnamed
                res.Names[i] = name.Contains("(") || name.Length == 0 || char.IsDigit(name[0]) || name[0] == '\'' ? "" : name;
                res.Types[i] = TypeOf(r.GetDataTypeName(i));
            }
            while (rows && r.Read())
            {
                var a = new object[n];
                r.GetValues(a);
                res.Rows.Add(a);
            }
            for (int i = 0; i < n; i++)
            {
                var t = res.Types[i] ?? Infer(res.Rows.Select(a => a[i]).Where(v => !(v is DBNull)).ToList());
                res.Types[i] = t;
                foreach (var a in res.Rows) a[i] = Conv(a[i], t);
            }
            return res;
        }

        /// <summary>The CLR type SQL Server gives a column of a declared type (stored as ms_type; see TSql.cs).</summary>
        static Type TypeOf(string decl)
        {
            var d = (decl ?? "").ToLowerInvariant();
            if (d.StartsWith("ms_")) d = d.Substring(3);
            int p = d.IndexOf('(');
            switch ((p >= 0 ? d.Substring(0, p) : d).Trim())
            {
                case "int": case "integer": return typeof(int);
                case "bigint": return typeof(long);
                case "smallint": return typeof(short);
                case "tinyint": return typeof(byte);
                case "bit": return typeof(bool);
                case "float": return typeof(double);
                case "real": return typeof(float);
                case "decimal": case "numeric": case "money": case "smallmoney": return typeof(decimal);
                case "datetime": case "date": case "smalldatetime": case "datetime2": return typeof(DateTime);
                case "nvarchar": case "varchar": case "nchar": case "char": case "text": case "ntext": case "sysname": case "xml": case "uniqueidentifier": return typeof(string);
                case "varbinary": case "binary": case "image": case "blob": return typeof(byte[]);
                default: return null;
            }
        }

        static Type Infer(List<object> vs)
        {
            if (vs.Count > 0 && vs.All(v => v is string x && IsoDate.IsMatch(x))) return typeof(DateTime); // e.g. GETDATE()
            if (vs.Count == 0 || vs.Any(v => v is string)) return typeof(string);
            if (vs.Any(v => v is byte[])) return typeof(byte[]);
            if (vs.Any(v => v is double)) return typeof(double);
            return vs.All(v => Convert.ToInt64(v) >= int.MinValue && Convert.ToInt64(v) <= int.MaxValue) ? typeof(int) : typeof(long);
        }

        static readonly Text.RegularExpressions.Regex IsoDate = new Text.RegularExpressions.Regex(@"^\d{4}-\d\d-\d\d \d\d:\d\d:\d\d(\.\d+)?$");
        static readonly string[] DateFormats = { "yyyy-MM-dd HH:mm:ss.FFFFFFF", "yyyy-MM-ddTHH:mm:ss.FFFFFFF", "yyyy-MM-dd", "yyyyMMdd HH:mm:ss.FFF", "yyyyMMdd" };
        static object Conv(object v, Type t)
        {
            if (v is DBNull || v == null || v.GetType() == t) return v ?? DBNull.Value;
            var s = v as string;
            if (t == typeof(string)) return v is byte[] a ? Text.Encoding.UTF8.GetString(a) : Convert.ToString(v, Inv);
            if (t == typeof(byte[])) return s != null ? Text.Encoding.UTF8.GetBytes(s) : new byte[0];
            if (t == typeof(DateTime))
            {
                if (s == null) return new DateTime(1900, 1, 1).AddDays(Convert.ToDouble(v, Inv));
                if (s.Trim() == "") return new DateTime(1900, 1, 1);
                return DateTime.TryParseExact(s.Trim(), DateFormats, Inv, DateTimeStyles.None, out var d) ? d : DateTime.Parse(s, Inv);
            }
            if (t == typeof(bool))
                return s != null ? s.Trim() == "1" || Eq(s.Trim(), "true") : Convert.ToDouble(v, Inv) != 0;
            if (s != null)
            {
                if (!double.TryParse(s, NumberStyles.Float, Inv, out var x)) x = 0;
                v = x;
            }
            return Convert.ChangeType(v is double && t != typeof(double) && t != typeof(float) && t != typeof(decimal) ? Math.Truncate((double)v) : v, t, Inv);
        }

        // Server administration: CREATE DATABASE, BACKUP and RESTORE work on the files of the folder.
        void CreateDatabase(string name)
        {
            var f = FileOf(Folder, name);
            if (IO.File.Exists(f)) throw new SqlException("Database '" + name + "' already exists. Choose a different database name.");
            IO.File.WriteAllBytes(f, new byte[0]);
        }

        void Backup(string name, string to)
        {
            to = FixPath(to);
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(to)));
            // The backup is a plain copy of the database file that replaces whatever is at the
            // path, whereas SQL Server by default appends a backup set to an existing file.
            IO.File.Copy(FileOf(Folder, name), to, true);
        }

        static Result FileList(string from)
        {
            var n = Path.GetFileNameWithoutExtension(FixPath(from));
            // FILELISTONLY gives only these three columns and two rows named after the backup
            // file, while SQL Server lists the backup's actual files with many more columns.
            var r = new Result { Names = new[] { "LogicalName", "PhysicalName", "Type" }, Types = new[] { typeof(string), typeof(string), typeof(string) } };
            r.Rows.Add(new object[] { n, n + ".mdf", "D" });
            r.Rows.Add(new object[] { n + "_log", n + "_log.ldf", "L" });
            return r;
        }

        void Restore(string name, string from)
        {
            from = FixPath(from);
            if (!IO.File.Exists(from)) throw new SqlException("Cannot open backup device '" + from + "'. Operating system error 2(The system cannot find the file specified.).");
            var target = FileOf(Folder, name);
            SqliteDb db;
            lock (open) open.TryGetValue(target, out db);
            if (db == null) { IO.File.Copy(from, target, true); return; }
            lock (db)
            {
                db.conn?.Dispose();
                db.conn = null;
                db.attached.Clear();
                IO.File.Copy(from, target, true);
            }
        }
    }
}
