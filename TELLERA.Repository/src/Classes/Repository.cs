/*
 * Turns entity objects into SQL text by reflection and maps query rows back onto new T instances,
 * all run through a DbProvider that the repository creates and disposes. Save, Update and Delete
 * read the table name from the TableProperty attribute, pick columns with AttributeControl, render
 * values with ConvertToDbValue and hand the text to the provider. The Get methods either run a
 * caller's query or build a select from the same attribute and column filter, then copy each
 * column to the property of the same name. Most members catch exceptions, log the message through
 * LogYaz.Yaz and return it in Error instead of throwing.
 */
using TELLERA.Repository.Attributes;
using TELLERA.Repository.Interfaces;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;

namespace TELLERA.Repository.Classes
{
    public class Repository<T> : IRepository<T>, IDisposable
    {
        /// <summary>
        /// Created in the constructor and disposed by Dispose. Its dbTransaction picks the
        /// transaction mode for the one-argument overloads, and its dbConnection supplies the
        /// Database name and the connection string used for logging.
        /// </summary>
        public readonly DbProvider dbprovider;

        public Repository(string connectionstring, DbProvider.ProviderType p = DbProvider.ProviderType.SqlClient)
        {
            dbprovider = new DbProvider(p, connectionstring);
        }

        #region "Yardımcı" Metotlar

        /// <summary>
        /// Decides whether a property takes part in a column list, checking in this order.
        /// PrimaryKey drops it unless PrimaryKeyControl is true, VisibleFalse always drops it, and
        /// NotUpdate drops it only when update is true. Select_Only returns
        /// Convert.ToBoolean(nerden), so such a property is kept for any non-zero nerden. Because
        /// that return comes first, a Select_Only property is kept even if it also has RowState or
        /// Assoc. Otherwise RowState or Assoc drop it. Save and Update pass 0, and the Get methods
        /// pass 1.
        /// </summary>
        private bool AttributeControl(PropertyInfo property, bool PrimaryKeyControl, int nerden, bool update = false)
        {
            if (!PrimaryKeyControl && property.GetCustomAttributes(typeof(PrimaryKey), true).Length > 0) return false;
            if (property.GetCustomAttributes(typeof(VisibleFalse), true).Length > 0) return false;

            if (update && property.GetCustomAttributes(typeof(NotUpdate), true).Length > 0) return false;

            if (property.GetCustomAttributes(typeof(Select_Only), true).Length > 0)
                return Convert.ToBoolean(nerden);

            if (property.GetCustomAttributes(typeof(RowState), true).Length > 0) return false;

            return property.GetCustomAttributes(typeof(Assoc), true).Length <= 0;
        }

        #endregion "Yardımcı" Metotlar

        #region Kayit / Güncelleme / Sil

        /// <summary>
        /// Builds one insert and asks for the new identity in the same batch. Example: with Id
        /// marked PrimaryKey, Name = "O'Neil" and Active = true, the text is insert into
        /// T(Name,Active) values ('O''Neil',1) SELECT SCOPE_IDENTITY(). logyaz is passed to the
        /// provider and also gates the logging in the catch.
        /// </summary>
        public Result<int> Save(object entity, bool TransactionState, bool logyaz = true, string dbname = "")
        {
            var gln = new Result<int>();
            try
            {
                var modelType = entity.GetType();
                var properties = modelType.GetProperties();

                var sqlTextInsert = new StringBuilder();
                var sbColumnsValues = new StringBuilder();

                // A type without TableProperty makes the [0] index throw, and the catch reports
                // that in Error.
                var table = modelType.GetCustomAttributes(typeof(TableProperty), true)[0] as TableProperty;
                var tableName = table.Name;
                // dbname is prefixed directly to the connection's current database name: dbname
                // "Arc_", database "Main" and table "Stok" give Arc_Main.dbo.Stok.
                if (dbname != "") tableName = dbname + dbprovider.dbConnection.Database + ".dbo." + tableName;

                sqlTextInsert.Append("insert into " + tableName + "(");

                foreach (var property in properties.Where(property => AttributeControl(property, false, 0)))
                {
                    sqlTextInsert.Append(property.Name + ",");
                    var value = property.GetValue(entity, null);
                    sbColumnsValues.Append(ConvertToDbValue(value, property.PropertyType) + ",");
                }

                // Drops the trailing commas. If no property passes the filter, sbColumnsValues is
                // empty and Remove with start -1 throws, which ends in Error.
                sqlTextInsert = sqlTextInsert.Remove(sqlTextInsert.Length - 1, 1);
                sbColumnsValues = sbColumnsValues.Remove(sbColumnsValues.Length - 1, 1);
                sqlTextInsert.Append(") values (");
                sqlTextInsert.Append(sbColumnsValues + ") SELECT SCOPE_IDENTITY()");

                return dbprovider.RunExecuteScalar(sqlTextInsert.ToString(), TransactionState, logyaz);
            }
            catch (Exception ex)
            {
                if (logyaz) LogYaz.Yaz(ex.Message, dbprovider.dbConnection.ConnectionString);
                gln.Error = ex.Message;
                return gln;
            }
        }

        /// <summary>
        /// The one-argument Save, Update and Delete join the transaction that ConTranOpen holds,
        /// and run in their own when none is open.
        /// </summary>
        public Result<int> Save(object entity) => Save(entity, dbprovider.dbTransaction == null);
        public Result<int> Save(string query) => Save(query, dbprovider.dbTransaction == null);
        public Result<int> Update(object entity) => Update(entity, dbprovider.dbTransaction == null);
        public Result<int> Update(string query) => Update(query, dbprovider.dbTransaction == null);
        public Result<int> Delete(object entity) => Delete(entity, dbprovider.dbTransaction == null);
        public Result<int> Delete(string query) => Delete(query, dbprovider.dbTransaction == null);

        /// <summary>
        /// Runs the text as a scalar when it contains SCOPE_IDENTITY (the match is case-sensitive),
        /// and as a non-query otherwise. Unlike the entity Save, its catch always logs.
        /// </summary>
        public Result<int> Save(string query, bool TransactionState)
        {
            var gln = new Result<int>();
            try
            {
                return query.Contains("SCOPE_IDENTITY") ? dbprovider.RunExecuteScalar(query, TransactionState) : dbprovider.RunExecuteNonQuery(query, TransactionState);
            }
            catch (Exception ex)
            {
                LogYaz.Yaz(ex.Message, dbprovider.dbConnection.ConnectionString);
                gln.Error = ex.Message;
                return gln;
            }
        }

        /// <summary>
        /// Keeps the primary key (PrimaryKeyControl is true) but drops NotUpdate and Select_Only
        /// properties. The key feeds the where clause, and every other kept property becomes column
        /// = literal. Example: Id = 7 and Name = "A" give update T set Name = 'A' where Id=7. The
        /// key is cast to int, so a key of another type throws InvalidCastException into Error.
        /// dbname is not applied here.
        /// </summary>
        public Result<int> Update(object entity, bool TransactionState)
        {
            var gln = new Result<int>();
            try
            {
                var modelType = entity.GetType();
                var properties = modelType.GetProperties();

                var sqlTextUpdate = new StringBuilder();

                var table = modelType.GetCustomAttributes(typeof(TableProperty), true)[0] as TableProperty;

                var tableName = table.Name;

                sqlTextUpdate.Append("update " + tableName + " set ");

                // These stay empty and 0 when no property carries PrimaryKey.
                var primaryKeyName = "";
                var primaryKeyValue = 0;
                foreach (var property in properties.Where(property => AttributeControl(property, true, 0, true)))
                {
                    if (property.GetCustomAttributes(typeof(PrimaryKey), true).Length > 0)
                    {
                        primaryKeyName = property.Name;
                        primaryKeyValue = (int)property.GetValue(entity, null);
                    }
                    else
                    {
                        sqlTextUpdate.Append(property.Name + " = " + ConvertToDbValue(property.GetValue(entity, null), property.PropertyType) + ",");
                    }
                }

                sqlTextUpdate = sqlTextUpdate.Remove(sqlTextUpdate.Length - 1, 1);
                sqlTextUpdate.Append(" where " + primaryKeyName + "=" + primaryKeyValue);

                return dbprovider.RunExecuteNonQuery(sqlTextUpdate.ToString(), TransactionState);
            }
            catch (Exception ex)
            {
                LogYaz.Yaz(ex.Message, dbprovider.dbConnection.ConnectionString);
                gln.Error = ex.Message;
                return gln;
            }
        }

        /// <summary>
        /// paramlist goes to the provider together with the text.
        /// </summary>
        public Result<int> Update(string query, bool TransactionState, Dictionary<string, object> paramlist = null)
        {
            var gln = new Result<int>();
            try
            {
                return dbprovider.RunExecuteNonQuery(query, TransactionState, paramlist);
            }
            catch (Exception ex)
            {
                LogYaz.Yaz(ex.Message, dbprovider.dbConnection.ConnectionString);
                gln.Error = ex.Message;
                return gln;
            }
        }

        /// <summary>
        /// Uses only the first PrimaryKey property and appends its value by string concatenation,
        /// not through ConvertToDbValue, so no quoting or formatting is added. Example: Id = 12 on
        /// table Stok gives delete from Stok where Id = 12. With no PrimaryKey property, the text
        /// stays empty.
        /// </summary>
        public Result<int> Delete(object entity, bool TransactionState)
        {
            var gln = new Result<int>();
            try
            {
                var modelType = entity.GetType();
                var table = modelType.GetCustomAttributes(typeof(TableProperty), true)[0] as TableProperty;
                var tableName = table.Name;
                var props = modelType.GetProperties();

                var sb = new StringBuilder();
                foreach (var prop in props)
                {
                    if (prop.GetCustomAttributes(typeof(PrimaryKey), true).Length <= 0) continue;
                    sb.Append("delete from " + tableName + " where " + prop.Name + " = " + prop.GetValue(entity, null));
                    break;
                }

                return dbprovider.RunExecuteNonQuery(sb.ToString(), TransactionState);
            }
            catch (Exception ex)
            {
                LogYaz.Yaz(ex.Message, dbprovider.dbConnection.ConnectionString);
                gln.Error = ex.Message;
                return gln;
            }
        }

        /// <summary>
        /// Has no try/catch, so exceptions from the provider reach the caller instead of being
        /// logged into Error.
        /// </summary>
        public Result<int> Delete(string query, bool TransactionState)
        {
            return dbprovider.RunExecuteNonQuery(query, TransactionState);
        }

        #endregion Kayit / Güncelleme / Sil

        #region Get

        /// <summary>
        /// A non-empty query is run as is, and criters, dbname and alias are then ignored.
        /// Otherwise a select is built from the kept columns. Example: criters "Id &gt; 5" and
        /// alias "s" give Select Id,Name from Stok AS s WITH (NOLOCK)  where Id &gt; 5. The reader
        /// is always requested with TransactionState true. Rows land in a BindingList returned in
        /// ResultList, which stays null on error.
        /// </summary>
        public Result<T> GetAll(string query, string criters = "", string dbname = "", string alias = "", Dictionary<string, object> paramlist = null)
        {
            var gln = new Result<T>()
            {
                ResultList = null
            };
            try
            {
                // T needs a public parameterless constructor. This instance only supplies the type
                // for reflection.
                var verilertipmodel = (T)Activator.CreateInstance(typeof(T));
                var modelType = verilertipmodel.GetType();
                var properties = modelType.GetProperties();

                var sbColumns = new StringBuilder();

                string sqltex;
                if (query != string.Empty)
                {
                    sqltex = query;
                }
                else
                {
                    foreach (var property in properties.Where(property => AttributeControl(property, true, 1, false)))
                    {
                        sbColumns.Append(property.Name + ",");
                    }

                    sbColumns = sbColumns.Remove(sbColumns.Length - 1, 1);

                    var table = modelType.GetCustomAttributes(typeof(TableProperty), true)[0] as TableProperty;
                    var tableName = table.Name;
                    if (dbname != "") tableName = dbname + dbprovider.dbConnection.Database + ".dbo." + tableName;
                    if (!string.IsNullOrEmpty(alias)) tableName = tableName + " AS " + alias;
                    // criters must not be null, since calling Trim on it would throw into Error.
                    sqltex = "Select " + sbColumns + " from " + tableName + " WITH (NOLOCK) " + (criters.Trim().Length > 0 ? " where " + criters : "");
                }
                var verilertip = new BindingList<T>();
                using (var r = dbprovider.RunGetReader(sqltex, true, paramlist))
                {
                    if (r.HasError)
                    {
                        gln.Error = r.Error;
                        return gln;
                    }
                    while (r.Reader.Read())
                    {
                        var verilertipmodelx = (T)Activator.CreateInstance(typeof(T));

                        foreach (var property in properties.Where(property => AttributeControl(property, true, 1, false)))
                        {
                            object valuer = "";
                            try
                            {
                                // Reading a column the result lacks throws. The catch skips that
                                // property and leaves its default, so a custom query may return a
                                // subset of the columns.
                                valuer = r.Reader[property.Name];
                            }
                            catch (Exception)
                            {
                                continue;
                            }

                            // With DataType_Mikro_V14 of Type "int", the value is turned into its
                            // string form. The property must then accept a string, or SetValue
                            // throws and the whole list is lost.
                            var dataType = property.GetCustomAttributes(typeof(DataType_Mikro_V14), true);
                            if (dataType.Length > 0)
                            {
                                var dt = dataType[0] as DataType_Mikro_V14;

                                switch (dt.Type)
                                {
                                    case "int":
                                        valuer = valuer.ToString();
                                        break;
                                }
                            }

                            if (property.CanWrite)
                                property.SetValue(verilertipmodelx, (valuer == DBNull.Value) ? null : valuer, null);
                        }
                        verilertip.Add(verilertipmodelx);
                    }
                    // Result.Dispose is empty, so this Close is what releases the reader before
                    // the using block ends.
                    r.Reader.Close();
                }
                gln.ResultList = verilertip;
                return gln;
            }
            catch (Exception ex)
            {
                LogYaz.Yaz(ex.Message, dbprovider.dbConnection.ConnectionString);
                gln.Error = ex.Message;
                return gln;
            }
        }

        /// <summary>
        /// Reads only the first column of each row and casts it straight to T, so T must match the
        /// boxed type exactly. An int column needs T int, and a DBNull value throws into Error.
        /// </summary>
        public Result<T> GetAllSimple(string sqltex)
        {
            var gln = new Result<T>()
            {
                ResultList = null
            };
            try
            {
                var verilertip = new BindingList<T>();
                using (var r = dbprovider.RunGetReader(sqltex, true))
                {
                    if (r.HasError)
                    {
                        gln.Error = r.Error;
                        return gln;
                    }
                    while (r.Reader.Read())
                    {
                        var valuer = r.Reader[0];
                        verilertip.Add((T)valuer);
                    }
                    r.Reader.Close();
                }
                gln.ResultList = verilertip;
                return gln;
            }
            catch (Exception ex)
            {
                LogYaz.Yaz(ex.Message, dbprovider.dbConnection.ConnectionString);
                gln.Error = ex.Message;
                return gln;
            }
        }

        /// <summary>
        /// Builds columns the same way as the first GetAll, but with no criteria, alias or dbname.
        /// It also has no per-column catch, so a missing column throws and the call ends with Error
        /// and a null ResultList.
        /// </summary>
        public Result<T> GetAll()
        {
            var gln = new Result<T>()
            {
                ResultList = null
            };
            try
            {
                var verilertipmodel = (T)Activator.CreateInstance(typeof(T));
                var modelType = verilertipmodel.GetType();
                var properties = modelType.GetProperties();

                var sbColumns = new StringBuilder();

                foreach (var property in properties.Where(property => AttributeControl(property, true, 1, false)))
                {
                    sbColumns.Append(property.Name + ",");
                }

                sbColumns = sbColumns.Remove(sbColumns.Length - 1, 1);

                var table = modelType.GetCustomAttributes(typeof(TableProperty), true)[0] as TableProperty;

                var tableName = table.Name;
                var sqltex = "Select " + sbColumns + " from " + tableName + " WITH (NOLOCK) ";

                var verilertip = new BindingList<T>();
                using (var r = dbprovider.RunGetReader(sqltex, true))
                {
                    if (r.HasError)
                    {
                        gln.Error = r.Error;
                        return gln;
                    }
                    while (r.Reader.Read())
                    {
                        var verilertipmodelx = (T)Activator.CreateInstance(typeof(T));

                        foreach (var property in properties.Where(property => AttributeControl(property, true, 1, false)))
                        {
                            var valuer = r.Reader[property.Name];
                            var dataType = property.GetCustomAttributes(typeof(DataType_Mikro_V14), true);
                            if (dataType.Length > 0)
                            {
                                var dt = dataType[0] as DataType_Mikro_V14;

                                switch (dt.Type)
                                {
                                    case "int":
                                        valuer = valuer.ToString();
                                        break;
                                }
                            }

                            if (property.CanWrite)
                                property.SetValue(verilertipmodelx, (valuer == DBNull.Value) ? null : valuer, null);
                        }

                        verilertip.Add(verilertipmodelx);
                    }
                    r.Reader.Close();
                }
                gln.ResultList = verilertip;
                return gln;
            }
            catch (Exception ex)
            {
                LogYaz.Yaz(ex.Message, dbprovider.dbConnection.ConnectionString);
                gln.Error = ex.Message;
                return gln;
            }
        }

        /// <summary>
        /// Fills the single instance created for reflection, not a new one per row. With several
        /// rows the last row's values win, and with none the caller gets that instance with default
        /// property values. Top 1 with criters "Id=3" gives Select  Top 1 Id,Name from T WITH
        /// (NOLOCK)  where Id=3.
        /// </summary>
        public Result<T> GetById(string query, string criters, int Top = 0, bool TransactionState = true, Dictionary<string, object> paramlist = null)
        {
            var gln = new Result<T>()
            {
                ResultT = default(T)
            };
            // Declared outside the try so that the catch can close the reader when reading fails.
            Result<int> r = null;
            try
            {
                var verilertipmodel = (T)Activator.CreateInstance(typeof(T));
                var modelType = verilertipmodel.GetType();
                var properties = modelType.GetProperties();

                var sbColumns = new StringBuilder();

                string sqltex;
                if (query != string.Empty)
                {
                    sqltex = query;
                }
                else
                {
                    foreach (var property in properties.Where(property => AttributeControl(property, true, 1, false)))
                    {
                        sbColumns.Append(property.Name + ",");
                    }

                    sbColumns = sbColumns.Remove(sbColumns.Length - 1, 1);

                    var table = modelType.GetCustomAttributes(typeof(TableProperty), true)[0] as TableProperty;

                    var tableName = table.Name;
                    sqltex = "Select " + ((Top != 0) ? " Top " + Top + " " : "") + sbColumns + " from " + tableName + " WITH (NOLOCK) " + (criters.Trim().Length > 0 ? " where " + criters : "");
                }

                // This reader is not in a using block. It is closed explicitly after the loop and
                // in the catch.
                r = dbprovider.RunGetReader(sqltex, TransactionState, paramlist);
                if (r.HasError)
                {
                    gln.Error = r.Error;
                    return gln;
                }
                while (r.Reader.Read())
                {
                    foreach (var property in properties.Where(property => AttributeControl(property, true, 1, false)))
                    {
                        var valuer = r.Reader[property.Name];
                        var dataType = property.GetCustomAttributes(typeof(DataType_Mikro_V14), true);
                        if (dataType.Length > 0)
                        {
                            var dt = dataType[0] as DataType_Mikro_V14;

                            switch (dt.Type)
                            {
                                case "int":
                                    valuer = valuer.ToString();
                                    break;
                            }
                        }

                        if (property.CanWrite)
                            property.SetValue(verilertipmodel, (valuer == DBNull.Value) ? null : valuer, null);
                    }
                }
                r.Reader.Close();
                gln.ResultT = verilertipmodel;
                return gln;
            }
            catch (Exception ex)
            {
                r?.Reader?.Close();
                LogYaz.Yaz(ex.Message, dbprovider.dbConnection.ConnectionString);
                gln.Error = ex.Message;
                return gln;
            }
        }

        /// <summary>
        /// Returns the provider's Result unchanged. The catch only covers exceptions that the
        /// provider lets through.
        /// </summary>
        public Result<int> GetByInt(string query, bool TransactionState = true, Dictionary<string, object> paramlist = null)
        {
            var gln = new Result<int>();
            try
            {
                return dbprovider.RunExecuteScalar(query, TransactionState, true, paramlist);
            }
            catch (Exception ex)
            {
                LogYaz.Yaz(ex.Message, dbprovider.dbConnection.ConnectionString);
                gln.Error = ex.Message;
                return gln;
            }
        }

        /// <summary>
        /// Follows the same pattern as GetByInt, using the double scalar call; GetByString below
        /// does the same with the string call.
        /// </summary>
        public Result<double> GetByDouble(string query, bool TransactionState = true, Dictionary<string, object> paramlist = null)
        {
            var gln = new Result<double>();
            try
            {
                return dbprovider.RunExecuteScalarDouble(query, TransactionState, paramlist);
            }
            catch (Exception ex)
            {
                LogYaz.Yaz(ex.Message, dbprovider.dbConnection.ConnectionString);
                gln.Error = ex.Message;
                return gln;
            }
        }

        public Result<string> GetByString(string query, bool TransactionState = true, Dictionary<string, object> paramlist = null)
        {
            var gln = new Result<string>();
            try
            {
                return dbprovider.RunExecuteScalarStr(query, TransactionState, paramlist);
            }
            catch (Exception ex)
            {
                LogYaz.Yaz(ex.Message, dbprovider.dbConnection.ConnectionString);
                gln.Error = ex.Message;
                return gln;
            }
        }

        #endregion Get

        /// <summary>
        /// insert into Tablo(Degis) values(Deger)
        /// </summary>
        private string ConvertToDbValue(object value, Type type = null)
        {
            // Renders a value as SQL literal text for the insert and update builders, choosing the
            // form by the runtime type of value. The type argument matters only when value is
            // null.
            try
            {
                // A null byte[] property gives NULL. Any other null gives '', an empty string
                // literal.
                if (value == null) return type == typeof(byte[]) ? "NULL" : "''";

                // Matches on the runtime type name, so a nullable int holding 5 arrives as Int32
                // and falls through to default.
                switch (value.GetType().ToString())
                {
                    case "System.String":
                        // Doubles single quotes: O'Neil becomes 'O''Neil'.
                        return "'" + value.ToString().Replace("'", "''") + "'";

                    case "System.DateTime":
                        var dateTime = "'";
                        // Dates at or before the clamp value are replaced by it, so
                        // DateTime.MinValue is never written. The invariant yyyyMMdd HH:mm:ss form
                        // does not depend on the thread culture.
                        dateTime += Convert.ToDateTime(Convert.ToDateTime(value) <= new DateTime(1899, 12, 30) ? new DateTime(1899, 12, 30) : Convert.ToDateTime(value)).ToString("yyyyMMdd HH:mm:ss", CultureInfo.InvariantCulture);
                        dateTime += "'";
                        return dateTime;

                    case "System.Boolean":
                        return (bool)value ? "1" : "0";

                    case "System.Double":
                        // The invariant culture keeps '.' as the decimal separator, so 1.5 stays
                        // 1.5 even under a comma-decimal culture.
                        return Convert.ToDouble(value).ToString(CultureInfo.InvariantCulture);

                    case "System.Byte[]":
                        // Writes a hex literal: the bytes 0x0A and 0xFF become 0x0AFF.
                        return "0x" + BitConverter.ToString((byte[])value).Replace("-", "");

                    default:
                        // Integers, decimals and other types use their invariant string form
                        // without quotes; for example, 2.5m gives 2.5.
                        return Convert.ToString(value, CultureInfo.InvariantCulture);
                }
            }
            catch (Exception ex)
            {
                // On failure the result is an empty string, which goes into the SQL text as is.
                LogYaz.Yaz(ex.Message, dbprovider.dbConnection.ConnectionString);
                return "";
            }
        }

        #region Dispose Interface


        /// <summary>
        /// The repository owns the provider, so disposing the repository disposes the provider too.
        /// </summary>
        public void Dispose()
        {
            dbprovider.Dispose();
        }

        #endregion Dispose Interface
    }
}
