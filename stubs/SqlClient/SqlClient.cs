// Stand-in for System.Data.SqlClient over SQLite (Mono.Data.Sqlite), for this project's runs on
// machines without SQL Server. Own code, written from what the callers use: the ADO.NET classes.
// They shadow the framework's types (CS0436); the work is done by SqliteDb (SqliteDb.cs, TSql.cs).
using System.Collections;
using System.Collections.Generic;
using System.Data.Common;
using System.Globalization;

namespace System.Data.SqlClient
{
    public sealed class SqlException : DbException
    {
        internal SqlException(string message, Exception inner = null) : base(message, inner) { }
    }

    public sealed class SqlConnectionStringBuilder : DbConnectionStringBuilder
    {
        static readonly string[] DS = { "Data Source", "server", "address", "addr", "network address" },
            IC = { "Initial Catalog", "database" }, UID = { "User ID", "uid", "user" }, PWD = { "Password", "pwd" },
            TO = { "Connect Timeout", "connection timeout", "timeout" }, PO = { "Pooling" };
        public SqlConnectionStringBuilder() { }
        public SqlConnectionStringBuilder(string s) { ConnectionString = s; }
        string Get(string[] keys)
        {
            foreach (var k in keys) if (TryGetValue(k, out var v)) return Convert.ToString(v, CultureInfo.InvariantCulture);
            return "";
        }
        void Set(string[] keys, object v) { foreach (var k in keys) Remove(k); base[keys[0]] = v; }
        public string DataSource { get => Get(DS); set => Set(DS, value); }
        public string InitialCatalog { get => Get(IC); set => Set(IC, value); }
        public string UserID { get => Get(UID); set => Set(UID, value); }
        public string Password { get => Get(PWD); set => Set(PWD, value); }
        public int ConnectTimeout { get => int.TryParse(Get(TO), NumberStyles.Integer, CultureInfo.InvariantCulture, out var t) ? t : 15; set => Set(TO, value.ToString(CultureInfo.InvariantCulture)); }
        public bool Pooling { get => !Get(PO).Equals("false", StringComparison.OrdinalIgnoreCase); set => Set(PO, value ? "True" : "False"); }
    }

    public sealed class SqlConnection : DbConnection
    {
        string cs = "", db;
        ConnectionState state;
        internal SqliteDb D;
        internal SqlTransaction Tx;
        internal bool FmtOnly;
        public SqlConnection() { }
        public SqlConnection(string connectionString) { ConnectionString = connectionString; }
        public override string ConnectionString { get => cs; set => cs = value ?? ""; }
        public override string Database => db ?? SqliteDb.DbName(new SqlConnectionStringBuilder(cs).InitialCatalog);
        public override string DataSource => new SqlConnectionStringBuilder(cs).DataSource;
        /// <summary>
        /// A fixed version string, whatever database is open, where the real SqlConnection reports
        /// the connected server's version.
        /// </summary>
        public override string ServerVersion => "11.00.0000";
        public override ConnectionState State => state;
        public override void Open()
        {
            if (state == ConnectionState.Open) throw new InvalidOperationException("The connection was not closed. The connection's current state is open.");
            D = SqliteDb.Get(DataSource, Database);
            state = ConnectionState.Open;
        }
        public override void Close()
        {
            if (Tx != null) Tx.Rollback();
            D = null; db = null; FmtOnly = false;
            state = ConnectionState.Closed;
        }
        public override void ChangeDatabase(string name)
        {
            if (state != ConnectionState.Open) throw new InvalidOperationException("The connection is not open.");
            D = SqliteDb.Get(DataSource, name);
            db = D.Name;
        }
        protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel)
        {
            if (state != ConnectionState.Open) throw new InvalidOperationException("Invalid operation. The connection is closed.");
            if (Tx != null) throw new InvalidOperationException("SqlConnection does not support parallel transactions.");
            return Tx = new SqlTransaction(this);
        }
        /// <summary>
        /// The isolation level asked for is ignored here, and the transaction reports
        /// ReadUncommitted; the real SqlConnection starts the transaction at the level given.
        /// </summary>
        public new SqlTransaction BeginTransaction(IsolationLevel isolationLevel) => (SqlTransaction)BeginDbTransaction(isolationLevel);
        protected override DbCommand CreateDbCommand() => new SqlCommand { Connection = this };
        protected override void Dispose(bool disposing) { if (disposing && state == ConnectionState.Open) Close(); base.Dispose(disposing); }
    }

    /// <summary>One savepoint on the database's shared SQLite connection (see SqliteDb.Begin/End).</summary>
    public sealed class SqlTransaction : DbTransaction
    {
        readonly SqlConnection conn;
        readonly SqliteDb db;
        internal string Savepoint;
        internal bool Done;
        internal SqlTransaction(SqlConnection c) { conn = c; db = c.D; db.Begin(this); }
        protected override DbConnection DbConnection => Done ? null : conn;
        /// <summary>
        /// Always ReadUncommitted here, unlike the real SqlTransaction, which reports the level
        /// BeginTransaction was given.
        /// </summary>
        public override IsolationLevel IsolationLevel => IsolationLevel.ReadUncommitted;
        public override void Commit() => End(true);
        public override void Rollback() => End(false);
        void End(bool commit)
        {
            if (Done) throw new InvalidOperationException("This SqlTransaction has completed; it is no longer usable.");
            conn.Tx = null;
            db.End(this, commit);
        }
        protected override void Dispose(bool disposing) { if (disposing && !Done) End(false); base.Dispose(disposing); }
    }

    public sealed class SqlParameter : DbParameter
    {
        public SqlParameter() { }
        public SqlParameter(string name, object value) { ParameterName = name; Value = value; }
        public override DbType DbType { get; set; }
        public override ParameterDirection Direction { get; set; } = ParameterDirection.Input;
        public override bool IsNullable { get; set; }
        public override string ParameterName { get; set; }
        public override int Size { get; set; }
        public override string SourceColumn { get; set; }
        public override bool SourceColumnNullMapping { get; set; }
        public override DataRowVersion SourceVersion { get; set; }
        public override object Value { get; set; }
        /// <summary>
        /// Does nothing: DbType keeps whatever was set and is not inferred from Value, as it is in
        /// the real SqlParameter.
        /// </summary>
        public override void ResetDbType() { }
    }

    public sealed class SqlParameterCollection : DbParameterCollection
    {
        internal readonly List<SqlParameter> List = new List<SqlParameter>();
        public override int Count => List.Count;
        public override object SyncRoot => List;
        public override int Add(object value) { List.Add((SqlParameter)value); return List.Count - 1; }
        public SqlParameter AddWithValue(string name, object value) { var p = new SqlParameter(name, value); List.Add(p); return p; }
        public override void AddRange(Array values) { foreach (var v in values) Add(v); }
        public override void Clear() => List.Clear();
        public override bool Contains(object value) => List.Contains(value as SqlParameter);
        public override bool Contains(string value) => IndexOf(value) >= 0;
        public override void CopyTo(Array array, int index) => ((ICollection)List).CopyTo(array, index);
        public override IEnumerator GetEnumerator() => List.GetEnumerator();
        protected override DbParameter GetParameter(int index) => List[index];
        protected override DbParameter GetParameter(string name) => List[IndexOf(name)];
        public override int IndexOf(object value) => List.IndexOf(value as SqlParameter);
        public override int IndexOf(string name) => List.FindIndex(p => string.Equals(p.ParameterName, name, StringComparison.OrdinalIgnoreCase));
        public override void Insert(int index, object value) => List.Insert(index, (SqlParameter)value);
        public override void Remove(object value) => List.Remove(value as SqlParameter);
        public override void RemoveAt(int index) => List.RemoveAt(index);
        public override void RemoveAt(string name) => List.RemoveAt(IndexOf(name));
        protected override void SetParameter(int index, DbParameter value) => List[index] = (SqlParameter)value;
        protected override void SetParameter(string name, DbParameter value) => List[IndexOf(name)] = (SqlParameter)value;
    }

    public sealed class SqlCommand : DbCommand
    {
        readonly SqlParameterCollection ps = new SqlParameterCollection();
        SqlTransaction tx;
        public SqlCommand() { }
        public SqlCommand(string cmdText, SqlConnection connection) { CommandText = cmdText; Connection = connection; }
        public override string CommandText { get; set; }
        /// <summary>
        /// Nothing here stops a command after this many seconds, as the real SqlCommand does; the
        /// value is only kept for callers to read.
        /// </summary>
        public override int CommandTimeout { get; set; } = 30;
        public override CommandType CommandType { get; set; } = CommandType.Text;
        public override bool DesignTimeVisible { get; set; }
        public override UpdateRowSource UpdatedRowSource { get; set; }
        public new SqlConnection Connection { get; set; }
        protected override DbConnection DbConnection { get => Connection; set => Connection = (SqlConnection)value; }
        public new SqlParameterCollection Parameters => ps;
        protected override DbParameterCollection DbParameterCollection => ps;
        // A finished transaction still held by the command counts as none.
        public new SqlTransaction Transaction { get => tx != null && tx.Done ? null : tx; set => tx = value; }
        protected override DbTransaction DbTransaction { get => Transaction; set => tx = (SqlTransaction)value; }
        /// <summary>
        /// Does nothing, while the real SqlCommand tries to cancel a running command; Prepare below
        /// does nothing either.
        /// </summary>
        public override void Cancel() { }
        public override void Prepare() { }
        protected override DbParameter CreateDbParameter() => new SqlParameter();
        SqliteDb.Batch Run(string what)
        {
            if (Connection == null || Connection.State != ConnectionState.Open)
                throw new InvalidOperationException(what + " requires an open and available Connection. The connection's current state is closed.");
            return Connection.D.Execute(Connection, CommandText ?? "", ps.List);
        }
        public override int ExecuteNonQuery() => Run("ExecuteNonQuery").Affected;
        public override object ExecuteScalar()
        {
            var sets = Run("ExecuteScalar").Sets;
            return sets.Count > 0 && sets[0].Rows.Count > 0 ? sets[0].Rows[0][0] : null;
        }
        public new SqlDataReader ExecuteReader() => new SqlDataReader(Run("ExecuteReader").Sets);
        protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior) => ExecuteReader();
    }

    public sealed class SqlDataAdapter : DbDataAdapter
    {
        public SqlDataAdapter(SqlCommand selectCommand) { SelectCommand = selectCommand; }
    }

    /// <summary>A reader over result sets that SqliteDb has already read in full.</summary>
    public sealed class SqlDataReader : DbDataReader
    {
        readonly List<SqliteDb.Result> sets;
        int set, row = -1;
        bool closed;
        internal SqlDataReader(List<SqliteDb.Result> sets) { this.sets = sets; }
        SqliteDb.Result R => set < sets.Count ? sets[set] : SqliteDb.Result.None;
        object[] Row => row >= 0 && row < R.Rows.Count ? R.Rows[row] : throw new InvalidOperationException("Invalid attempt to read when no data is present.");
        public override int Depth => 0;
        public override int FieldCount => R.Names.Length;
        public override bool HasRows => R.Rows.Count > 0;
        public override bool IsClosed => closed;
        /// <summary>
        /// Always -1 here; the real SqlDataReader gives the rows changed by insert, update or
        /// delete statements.
        /// </summary>
        public override int RecordsAffected => -1;
        public override object this[int i] => GetValue(i);
        public override object this[string name] => GetValue(GetOrdinal(name));
        /// <summary>
        /// After Close this answers false, where the real SqlDataReader throws
        /// InvalidOperationException.
        /// </summary>
        public override bool Read() => !closed && ++row < R.Rows.Count;
        public override bool NextResult() { row = -1; return ++set < sets.Count; }
        public override void Close() => closed = true;
        public override string GetName(int i) => R.Names[i];
        public override Type GetFieldType(int i) => R.Types[i];
        public override string GetDataTypeName(int i) => R.Types[i].Name;
        public override int GetOrdinal(string name)
        {
            int i = Array.FindIndex(R.Names, n => string.Equals(n, name, StringComparison.OrdinalIgnoreCase));
            return i >= 0 ? i : throw new IndexOutOfRangeException(name);
        }
        public override object GetValue(int i) => Row[i];
        public override int GetValues(object[] values)
        {
            int n = Math.Min(values.Length, FieldCount);
            Array.Copy(Row, values, n);
            return n;
        }
        public override bool IsDBNull(int i) => GetValue(i) is DBNull;
        public override bool GetBoolean(int i) => Convert.ToBoolean(GetValue(i));
        public override byte GetByte(int i) => Convert.ToByte(GetValue(i));
        public override char GetChar(int i) => Convert.ToChar(GetValue(i));
        public override DateTime GetDateTime(int i) => Convert.ToDateTime(GetValue(i));
        public override decimal GetDecimal(int i) => Convert.ToDecimal(GetValue(i));
        public override double GetDouble(int i) => Convert.ToDouble(GetValue(i));
        public override float GetFloat(int i) => Convert.ToSingle(GetValue(i));
        public override Guid GetGuid(int i) => GetValue(i) is Guid g ? g : new Guid(GetString(i));
        public override short GetInt16(int i) => Convert.ToInt16(GetValue(i));
        public override int GetInt32(int i) => Convert.ToInt32(GetValue(i));
        public override long GetInt64(int i) => Convert.ToInt64(GetValue(i));
        public override string GetString(int i) => Convert.ToString(GetValue(i), CultureInfo.InvariantCulture);
        public override long GetBytes(int i, long offset, byte[] buffer, int bufferOffset, int length) => Copy((byte[])GetValue(i), offset, buffer, bufferOffset, length);
        public override long GetChars(int i, long offset, char[] buffer, int bufferOffset, int length) => Copy(GetString(i).ToCharArray(), offset, buffer, bufferOffset, length);
        static long Copy<T>(T[] src, long offset, T[] dst, int at, int length)
        {
            if (dst == null) return src.Length;
            int n = (int)Math.Max(0, Math.Min(length, src.Length - offset));
            Array.Copy(src, offset, dst, at, n);
            return n;
        }
        public override IEnumerator GetEnumerator() => new DbEnumerator(this);
        public override DataTable GetSchemaTable()
        {
            var t = new DataTable("SchemaTable");
            t.Columns.Add(SchemaTableColumn.ColumnName, typeof(string));
            t.Columns.Add(SchemaTableColumn.ColumnOrdinal, typeof(int));
            t.Columns.Add(SchemaTableColumn.ColumnSize, typeof(int));
            t.Columns.Add(SchemaTableColumn.DataType, typeof(Type));
            t.Columns.Add(SchemaTableColumn.AllowDBNull, typeof(bool));
            t.Columns.Add(SchemaTableColumn.IsKey, typeof(bool));
            t.Columns.Add(SchemaTableColumn.IsUnique, typeof(bool));
            // Size, nullability and key flags are fixed values here (-1, true, false), not read
            // from the table as in the real reader's schema table.
            for (int i = 0; i < FieldCount; i++) t.Rows.Add(R.Names[i], i, -1, R.Types[i], true, false, false);
            return t;
        }
    }
}
