/*
 * Runs SQL text against one SqlClient connection through a single command object that every call
 * reuses, returning Result values whose Error carries the exception message instead of throwing.
 * Each Run method takes a state flag: true makes the call open the connection itself and, for
 * RunExecuteNonQuery and RunExecuteScalar, wrap the statement in its own transaction that commits
 * on a nonzero outcome, rolls back on zero and then closes the connection. With state false a call
 * runs on whatever the caller prepared, normally a unit opened by ConTranOpen and ended by
 * ConTranCommit or ConTranRollBack. The dbTransaction field and the command's parameter collection
 * carry over from call to call. Failures are written through LogYaz, and most methods show the
 * WinForms wait cursor while working.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using System.Windows.Forms;
using TELLERA.Repository.Interfaces;

namespace TELLERA.Repository.Classes
{
    public class DbProvider : IDbProvider, IDisposable
    {
        /// <summary>
        /// SqlServer, MsSql and MsSqlProvider are aliases equal to SqlClient; only SqlClient is
        /// handled by the factory methods, and SqlClientCe falls to their default branch.
        /// </summary>
        public enum ProviderType
        {
            SqlClient,
            SqlClientCe,
            SqlServer = SqlClient,
            MsSql = SqlClient,
            MsSqlProvider = SqlClient
        }

        public readonly IDbConnection dbConnection;
        public readonly IDbCommand dbCommand;
        /// <summary>
        /// Current transaction shared by all Run methods: set by BeginTransaction, set to null by
        /// commit or rollback, and attached to the command whenever it is non-null.
        /// </summary>
        public IDbTransaction dbTransaction;

        private ProviderType prType; public ProviderType PrType
        {
            get { return prType; }
            set { prType = value; }
        }

        /// <summary>
        /// Returns a SqlConnection for SqlClient; any other type is logged with the connection
        /// string and yields null.
        /// </summary>
        private IDbConnection CreateConnection(string connection)
        {
            switch (PrType)
            {
                case ProviderType.SqlClient:
                    return new SqlConnection(connection);
                default:
                    LogYaz.Yaz("Provider Type Desteklenmiyor...TELLERA Yazılım", connection);
                    return null;
            }
        }
        /// <summary>
        /// The connection string is used only for the log entry; the command is bound to the
        /// connection by the constructor.
        /// </summary>
        private IDbCommand CreateCommand(string connection)
        {
            switch (PrType)
            {
                case ProviderType.SqlClient:
                    return new SqlCommand();
                default:
                    LogYaz.Yaz("Provider Type Desteklenmiyor...TELLERA Yazılım", connection);
                    return null;
            }
        }      

        public DbProvider(ProviderType p, string connection)
        {
            PrType = p;
            dbConnection = CreateConnection(connection);
            // For a provider other than SqlClient this is null, so the next line fails with a
            // NullReferenceException.
            dbCommand = CreateCommand(connection);
            dbCommand.Connection = dbConnection;
            // A CommandTimeout of 0 means the command waits indefinitely.
            dbCommand.CommandTimeout = 0;
            // A freshly created connection is Closed, so this changes nothing; the connection
            // stays closed until a Run call with state true or ConTranOpen opens it.
            myConnectionState(false);
        }
        /// <summary>
        /// Executes a query and hands back an open reader in result.Reader; ResultInt is not set.
        /// With state true it opens the connection but, unlike the other Run methods, begins no
        /// transaction and never closes it, so the caller must finish reading before anything
        /// closes the connection. While the reader is open, another command on the same connection
        /// fails unless the connection string enables MARS.
        /// </summary>
        public Result<int> RunGetReader(object query,bool state, Dictionary<string, object> paramlist = null)
        {
            Result<int> result = new Result<int>();
            try
            {
                Cursor.Current = Cursors.WaitCursor;

                if (state)
                {
                    // Without a connection the result carries an Error and no Reader.
                    if (!myConnectionState(true))
                    {
                        result.Error = "The connection could not be opened.";
                        return result;
                    }
                }
                // Joins a transaction begun by ConTranOpen; SqlClient refuses to execute a command
                // on a connection with a pending transaction unless the command carries that
                // transaction.
                if (dbTransaction != null) dbCommand.Transaction = dbTransaction;

                dbCommand.Connection = dbConnection;
                // query may be any object whose ToString gives the SQL text, for example a string
                // or a StringBuilder.
                dbCommand.CommandText = query.ToString();

                dbCommand.CommandTimeout = 0;
                SetParameters(paramlist);

                // A failure is logged and returned in Error; the result then has no Reader.
                result.Reader = dbCommand.ExecuteReader();

                Cursor.Current = Cursors.Default;
                return result;
            }
            catch (Exception ex)
            {
                Cursor.Current = Cursors.Default;
                LogYaz.Yaz(ex.Message, dbConnection.ConnectionString);
                result.Error = ex.Message;
                return result;
            }
        }

        /// <summary>
        /// With state true the statement runs alone in its own transaction: the connection is
        /// opened, the statement executed, the transaction committed when at least one row was
        /// affected or rolled back when none was, and the connection closed. With state false it
        /// runs on the connection and transaction the caller set up. The affected-row count goes to
        /// ResultInt; on failure it is 0 and Error holds the message.
        /// </summary>
        public Result<int> RunExecuteNonQuery(object query, bool state, Dictionary<string, object> paramlist = null)
        {
            Result<int> result = new Result<int>();

            try
            {
                Cursor.Current = Cursors.WaitCursor;

                if (state)
                {
                    // On an open failure the fresh result is returned without setting Error; the
                    // failure is only logged by myConnectionState.
                    if (!myConnectionState(true))
                        return result;
                    dbCommand.Connection = dbConnection;
                    BeginTransaction(); 
                    dbCommand.Transaction = dbTransaction;
                }

                if (dbTransaction != null) dbCommand.Transaction = dbTransaction;

                dbCommand.CommandText = query.ToString();
                dbCommand.CommandTimeout = 0;
                SetParameters(paramlist);
                // ExecuteNonQuery returns -1 when the statement reports no row count (for example
                // under SET NOCOUNT ON); -1 is not 0, so that case commits.
                var cnt = dbCommand.ExecuteNonQuery();

                if (state)
                {
                    // Example: an UPDATE that matches no rows gives cnt 0 and is rolled back,
                    // while one that touches 3 rows commits and returns 3.
                    if (cnt == 0)
                        RollBackTransaction();
                    else
                        CommitTransaction();
                    myConnectionState(false);
                }

                Cursor.Current = Cursors.Default;
                result.ResultInt = cnt;
                return result; 
            }
            catch (Exception ex)
            {
                // Only a transaction this call began is rolled back; with state false the caller's
                // transaction is left for ConTranRollBack.
                if (state)
                {
                    RollBackTransaction();
                    Cursor.Current = Cursors.Default;
                }
                LogYaz.Yaz(ex.Message, dbConnection.ConnectionString);
                result.ResultInt = 0;
                result.Error = ex.Message;
                return result;
            }
        }

        /// <summary>
        /// Uses the same transaction pattern as RunExecuteNonQuery, but the outcome is the first
        /// column of the first row converted to int: 0, DBNull or no row leads to rollback,
        /// anything else to commit. Passing logyaz false suppresses LogYaz for both the open
        /// failure and the execution error.
        /// </summary>
        public Result<int> RunExecuteScalar(object query, bool state, bool logyaz = true, Dictionary<string, object> paramlist = null)
        {
            Result<int> result = new Result<int>();

            try
            {
                if (state)
                {
                    if (!myConnectionState(true, logyaz))
                        return result;
                    dbCommand.Connection = dbConnection;

                    BeginTransaction();

                    dbCommand.Transaction = dbTransaction;
                }

                dbCommand.CommandText = query.ToString();
                SetParameters(paramlist);
                if (dbTransaction != null) dbCommand.Transaction = dbTransaction;

                var cnt = 0;
                var obj = dbCommand.ExecuteScalar();
                // Convert.ToInt32 rounds fractional values to the nearest integer, with ties going
                // to even (2.5 gives 2), and throws beyond the int range, which lands in the
                // catch. Example: a scalar of 42 commits and yields 42.
                cnt = obj == DBNull.Value ? 0 : Convert.ToInt32(obj);
                if (state)
                {
                    if (cnt == 0)
                        RollBackTransaction();
                    else
                        CommitTransaction();
                    myConnectionState(false);
                }
                result.ResultInt = cnt;
                return result;
            }
            catch (Exception ex)
            {
                if (state)
                {
                    Cursor.Current = Cursors.Default;
                    RollBackTransaction();
                }
                if (logyaz) LogYaz.Yaz(ex.Message, dbConnection.ConnectionString);
                result.ResultInt = 0;
                result.Error = ex.Message;
                return result;
            }
        }

        /// <summary>
        /// Reads the first column of the first row as a double and never begins or commits a
        /// transaction: with state true it opens, reads and closes the connection, and with state
        /// false it reads inside any caller transaction.
        /// </summary>
        public Result<double> RunExecuteScalarDouble(object query, bool state, Dictionary<string, object> paramlist = null)
        {
            Result<double> result = new Result<double>();

            try
            {
                if (state)
                {
                    Cursor.Current = Cursors.WaitCursor;
                    if (!myConnectionState(true))
                        return result;
                    dbCommand.Connection = dbConnection;
                }

                dbCommand.CommandText = query.ToString();

                dbCommand.CommandTimeout = 0;

                SetParameters(paramlist);
                if (dbTransaction != null)
                {
                    dbCommand.Transaction = dbTransaction;
                }
 
                var cnt = 0d;

                // DBNull and null both give 0.
                var obj = dbCommand.ExecuteScalar();
                cnt = obj == DBNull.Value ? 0 : Convert.ToDouble(obj);

                if (state)
                {
                    myConnectionState(false);
                    Cursor.Current = Cursors.Default;
                }
                result.ResultDouble = cnt;

                return result;
            }
            catch (Exception ex)
            {
                if (state)
                {
                    Cursor.Current = Cursors.Default;
                }
                
                LogYaz.Yaz(ex.Message, dbConnection.ConnectionString);
                result.ResultDouble = 0;
                result.Error = ex.Message;
                return result;
            }
        }

        /// <summary>
        /// Returns the first column of the first row as text. Null is replaced by "", and
        /// Convert.ToString turns DBNull into an empty string as well, so no row and a NULL value
        /// both give "". Failures are not written to LogYaz; they are only returned in Error, with
        /// ResultStr set to "".
        /// </summary>
        public Result<string> RunExecuteScalarStr(object query, bool state, Dictionary<string, object> paramlist = null)
        {
            Result<string> result = new Result<string>();

            try
            {
                Cursor.Current = Cursors.WaitCursor;

                // No transaction is begun here; an existing one is attached below.
                if (state)
                {
                    if (!myConnectionState(true))
                        return result;
                    dbCommand.Connection = dbConnection;
                }

                dbCommand.CommandText = query.ToString();

                dbCommand.CommandTimeout = 0;

                SetParameters(paramlist);
                if (dbTransaction != null) dbCommand.Transaction = dbTransaction;
                var value = dbCommand.ExecuteScalar();
                if (state)
                {
                    myConnectionState(false);
                    Cursor.Current = Cursors.Default;
                }

                value = value ?? "";
                result.ResultStr = Convert.ToString(value);

                return result;
            }
            catch (Exception ex)
            {
                if (state)
                {
                    Cursor.Current = Cursors.Default;
                }                
                result.ResultStr = "";
                result.Error = ex.Message;

                return result;
            }
        }

        /// <summary>
        /// Puts the parameters on the shared command; a name already there takes the new value.
        /// </summary>
        private void SetParameters(Dictionary<string, object> paramlist)
        {
            // Parameters are never removed, so names from earlier calls stay on the shared command
            // with their last values and are sent again with later queries.
            if (paramlist == null) return;
            foreach (KeyValuePair<string, object> p in paramlist)
            {
                // The match is on the full parameter name: a key such as "@id" used in two calls
                // updates the same SqlParameter. A C# null value leaves a SqlParameter unsupplied,
                // while DBNull.Value sends SQL NULL.
                if (dbCommand.Parameters.Contains(p.Key))
                    ((IDataParameter)dbCommand.Parameters[p.Key]).Value = p.Value;
                else
                    dbCommand.Parameters.Add(new SqlParameter { ParameterName = p.Key, Value = p.Value });
            }
        }

        /// <summary>
        /// With state true the connection is opened if it is Closed, and false is returned only
        /// when Open throws, after the cursor is reset and the error is logged unless logyaz is
        /// false. With state false an Open connection is closed. Other states, such as Broken, are
        /// left as they are and reported as true.
        /// </summary>
        public bool myConnectionState(bool state,bool logyaz=true)
        {
            if (state)
            {
                if (dbConnection.State == ConnectionState.Closed)
                {
                    try
                    {
                        dbConnection.Open();
                    }
                    catch (Exception ex)
                    {
                        Cursor.Current = Cursors.Default;
                        if (logyaz) LogYaz.Yaz(ex.Message, dbConnection.ConnectionString);
                        return false;
                    }
                }
                return true;
            }
            else
            {
                // Closing a SqlConnection rolls back any transaction still pending on it, yet
                // dbTransaction is not cleared here, so calling this with false in the middle of a
                // ConTranOpen unit discards that work.
                if (dbConnection.State == ConnectionState.Open) dbConnection.Close();
                return true;
            }
        }

        /// <summary>
        /// Start of a multi-statement unit: call this, run the Run methods with state false, then
        /// call ConTranCommit or ConTranRollBack. Throws when the transaction cannot begin.
        /// </summary>
        public void ConTranOpen()
        {
            try
            {
                Cursor.Current = Cursors.WaitCursor;

                // Its false result on an open failure is ignored; BeginTransaction then throws on
                // the closed connection, and the catch below handles it.
                myConnectionState(true);

                dbCommand.Connection = dbConnection;

                BeginTransaction();

                Cursor.Current = Cursors.Default;
            }
            catch (Exception ex)
            {
                LogYaz.Yaz(ex.Message, dbConnection.ConnectionString);
                // This is a no-op unless an earlier transaction is still held in dbTransaction.
                RollBackTransaction();
                throw;
            }
        }

        /// <summary>
        /// Throws when the commit fails, after rolling back.
        /// </summary>
        public void ConTranCommit()
        {
            try
            {
                Cursor.Current = Cursors.WaitCursor;
                // If the commit throws, dbTransaction still holds the transaction, so the catch
                // can roll it back; the connection then stays open.
                CommitTransaction();

                myConnectionState(false);
                Cursor.Current = Cursors.Default;
            }
            catch (Exception ex)
            {
                LogYaz.Yaz(ex.Message, dbConnection.ConnectionString);
                RollBackTransaction();
                throw;
            }
        }

        /// <summary>
        /// Rolls back and closes the connection; errors are only logged and, unlike in ConTranOpen
        /// and ConTranCommit, never rethrown.
        /// </summary>
        public void ConTranRollBack()
        {
            try
            {
                Cursor.Current = Cursors.WaitCursor;
                RollBackTransaction();
                myConnectionState(false);
                Cursor.Current = Cursors.Default;
            }
            catch (Exception ex)
            {
                LogYaz.Yaz(ex.Message, dbConnection.ConnectionString);
                // RollBackTransaction catches its own errors, so this is reached only when closing
                // the connection or setting the cursor throws.
                RollBackTransaction();
            }
        }

        /// <summary>
        /// If BeginTransaction fails the error is logged and thrown; dbTransaction keeps its
        /// previous value.
        /// </summary>
        private void BeginTransaction()
        {
            try
            {
                if (dbConnection != null)
                {
                    // ReadUncommitted lets statements in this transaction read rows that other
                    // sessions have changed but not committed. SqlClient refuses a second
                    // transaction on the same connection, so a Run call with state true inside a
                    // ConTranOpen unit throws here, and that call's catch then rolls back the
                    // outer transaction.
                    dbTransaction =dbConnection.BeginTransaction(IsolationLevel.ReadUncommitted);
                }
            }
            catch (Exception ex)
            {
                LogYaz.Yaz(ex.Message, dbConnection.ConnectionString);
                throw;
            }
        }

        /// <summary>
        /// Does nothing when there is no transaction; after a commit the field is cleared, so a
        /// later commit is also a no-op. A failed commit is logged and thrown.
        /// </summary>
        private void CommitTransaction()
        {
            try
            {
                if (dbTransaction != null)
                {
                    dbTransaction.Commit();
                    // The field is set to null afterwards so that Run methods stop attaching the
                    // finished transaction to the command.
                    dbTransaction.Dispose();
                    dbTransaction = null;
                }
            }
            catch (Exception ex)
            {
                LogYaz.Yaz(ex.Message, dbConnection.ConnectionString);
                throw;
            }
        }

        /// <summary>
        /// Unlike BeginTransaction and CommitTransaction it only logs failures and does not
        /// rethrow, so it can run inside the other methods' catch blocks without raising a new
        /// exception. If Rollback throws, dbTransaction is not cleared.
        /// </summary>
        private void RollBackTransaction()
        {
            try
            {
                if (dbTransaction != null)
                {
                    dbTransaction.Rollback();
                    dbTransaction.Dispose();
                    dbTransaction = null;
                }
            }
            catch (Exception ex)
            {
                LogYaz.Yaz(ex.Message, dbConnection.ConnectionString);
            }
        }

        /// <summary>
        /// Closes and disposes the connection and the command, swallowing any exception.
        /// dbTransaction is not disposed here, although closing the connection rolls back a pending
        /// transaction.
        /// </summary>
        public void Dispose()
        {
            try
            {
                myConnectionState(false);
                dbConnection.Dispose();
                dbCommand.Dispose();
            }
            catch (Exception)
            {
                
            }
        }

    }
}
