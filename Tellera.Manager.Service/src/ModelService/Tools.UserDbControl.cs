/*
 * Makes sure a customer's SQL Server database exists, then passes it to DbTools.ControlAndCreateDb
 * together with the Designer models namespace. The server address and credentials come from the
 * "connection" app setting. The method looks the name up through master, creates the database if
 * it is absent, and then builds a second connection string that targets it. Every exception is
 * caught and discarded.
 */
using TELLERA.Repository.Classes;
using static TELLERA.Repository.Classes.DbProvider;
using TELLERA.Repository.DbMapping;
using Tellera.Manager.Service.Models.Designer;
using System;
using System.Configuration;
using System.Data.SqlClient;

namespace Tellera.Manager.Service.ModelService
{
    public partial class Tools
    {
        public static void GetUserDbControl(string customerurl){
            try
            {
                var conex = System.Configuration.ConfigurationManager.AppSettings["connection"];
                SqlConnectionStringBuilder configuredBuilder = new SqlConnectionStringBuilder(conex);

                // An empty customerurl selects the base name, while "acme" gives
                // "TELLERA_OCTOPOD_acme"; a null value is not equal to "" and yields
                // "TELLERA_OCTOPOD_".
                var dbname = customerurl == "" ? "TELLERA_OCTOPOD" : "TELLERA_OCTOPOD_" + customerurl;
                SqlConnectionStringBuilder masterBuilder = new SqlConnectionStringBuilder();
                masterBuilder.DataSource = configuredBuilder.DataSource;
                // The target database may not exist yet, so the lookup and the CREATE run against
                // master.
                masterBuilder.InitialCatalog = "master";
                masterBuilder.UserID = configuredBuilder.UserID;
                masterBuilder.Password = configuredBuilder.Password;
                masterBuilder.ConnectTimeout = 100000;
                masterBuilder.Pooling = false;
                conex = masterBuilder.ConnectionString;
                Repository<OctopusClientUsers> _rep = new Repository<OctopusClientUsers>(conex, ProviderType.SqlServer);
                // Single quotes are doubled so the name stays inside the SQL string literal.
                var count = _rep.GetByInt("SELECT COUNT(*) FROM master.dbo.sysdatabases WITH (NOLOCK) where name = '"+ dbname.Replace("'", "''") + "'", true).ResultInt;
                if (count == 0)
                {
                    using (SqlConnection cnn = new SqlConnection(conex))
                    {
                        // Closing brackets are doubled so the whole name stays one bracketed
                        // identifier.
                        using (SqlCommand cmd = new SqlCommand("CREATE DATABASE [" + dbname.Replace("]", "]]") + "]", cnn))
                        {
                            // A timeout of zero lets CREATE DATABASE run without a time limit.
                            cmd.CommandTimeout = 0;
                            cnn.Open();
                            cmd.ExecuteNonQuery();
                            cnn.Close();
                        }
                    }
                }
                SqlConnectionStringBuilder dbBuilder = new SqlConnectionStringBuilder();
                dbBuilder.DataSource = configuredBuilder.DataSource;
                // This connection uses the same server and credentials as the master connection
                // but opens the target database.
                dbBuilder.InitialCatalog = dbname;
                dbBuilder.UserID = configuredBuilder.UserID;
                dbBuilder.Password = configuredBuilder.Password;
                dbBuilder.ConnectTimeout = 100000;
                dbBuilder.Pooling = false;
                conex = dbBuilder.ConnectionString;
                DbTools.ControlAndCreateDb(dbname, GetAsmlist(), "Tellera.Manager.Service.Models.Designer", conex);
            }
            catch (Exception)
            {
            }
        }
    }
}
