using System;
using System.Configuration;
using System.Data.SqlClient;
using System.IO;
using System.Web;
using Tellera.Manager.Service.ModelService;

namespace Tellera.Manager.Service
{
    public class Global : HttpApplication
    {
        // Keeps the Job (and its timer) reachable for the life of the application.
        private static Job job;

        protected void Application_Start(object sender, EventArgs e)
        {
            var connection = ConfigurationManager.AppSettings["connection"];

            // Creates TELLERA_OCTOPOD and its modeled tables; the script adds the tables no model creates.
            Tools.GetUserDbControl("");
            var script = File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "App_Data", "Schema.sql"));
            using (var cnn = new SqlConnection(connection))
            using (var cmd = new SqlCommand(script, cnn))
            {
                cnn.Open();
                cmd.ExecuteNonQuery();
            }

            if ((ConfigurationManager.AppSettings["StartJob"] ?? "0") != "0")
            {
                job = new Job();
                job.Start(5, connection);
            }
        }
    }
}
