/*
 * Base class for service implementations, giving them per-request setup and logging against the
 * database. SetContextUser first applies the request's language to the current thread's culture
 * and UI culture. It then looks up the auth ticket among online users in the manager or client
 * user table, choosing the table and connection by login type, and throws a SecurityException when
 * no user matches. WriteLog saves a service-log row and swallows any failure. Derived services
 * call SetContextUser with a request before doing work.
 */
using System;
using System.Linq;
using System.Web;

using System.Web.Security;
using System.Configuration;
using static TELLERA.Repository.Classes.DbProvider;
using TELLERA.Repository.Classes;

using Tellera.Manager.Service.Models.Designer;
using Tellera.Manager.Service.ModelService;
using System.ServiceModel.Channels;
using System.Globalization;
using System.Threading;
using Tellera.Manager.Service.Models;
using Tellera.Manager.Service.Messages.Request;

namespace Tellera.Manager.Service.Base
{
    public class BaseService
    {
        private object contextUser;
        protected object ContextUser
        {
            set { contextUser = value; }
            get { return contextUser; }
        }

        protected void SetContextUser(BaseRequest request, string connection)
        {
            SetContextUser(request.AuthTicket, connection, request.LoginType, request.CustomerType, request.lang, request.UserId);
        }

        /// <summary>
        /// Sets both cultures before the lookup, so formatting and resource lookups on this thread
        /// follow the request language even when the ticket check then throws.
        /// </summary>
        private void SetContextUser(string authTicket, string connection, LoginType loginType, int customertype, string lang, int userId)
        {
            CultureInfo ci = new CultureInfo(lang);
            Thread.CurrentThread.CurrentUICulture = ci;
            Thread.CurrentThread.CurrentCulture = ci;


            var managerConnection = System.Configuration.ConfigurationManager.AppSettings["connection"];
            // Each single quote in the ticket is doubled before it is placed between quotes in the
            // SQL text, e.g. ab'c becomes ab''c.
            var safeTicket = (authTicket ?? string.Empty).Replace("'", "''");
            var query = "Select UserID from " + (loginType == global::LoginType.Manager ? "OCTOPOD_MANAGER_USERS  WITH (NOLOCK) " : "OCTOPOD_CLIENT_USERS  WITH (NOLOCK) ") + " where UserOnline = 1 and  UserAuthTicket = '" + safeTicket + "'";

            // Manager logins use the "connection" app setting; client logins use the connection
            // string passed in by the caller.
            var repository = new Repository<OctopusClientUsers>(loginType == global::LoginType.Manager ? managerConnection : connection, ProviderType.MsSql);

            var onlineUserId = repository.GetByInt(query, true).ResultInt;

            // A ResultInt of 0 is treated as no online user holding this ticket.
            if (onlineUserId == 0)
            {
                throw new System.Security.SecurityException("Yetkisiz kullanıcı erişimi. Sistem yöneticisi sizi sistemden atmış olabilir.");
            }

        }

        /// <summary>
        /// Any exception from creating the repository or saving is caught and dropped, so a logging
        /// failure never reaches the caller.
        /// </summary>
        internal void WriteLog(string message, string connection, int customerid, int userid)
        {
            try
            {
                var repository = new Repository<OctopusServiceLogs>(connection, ProviderType.MsSql);


                var log = new OctopusServiceLogs
                {
                    CreateDate = DateTime.Now,
                    UserID = userid,
                    CustomerID = customerid,
                    Methods = message
                };
                repository.Save(log, true, true, "");
            }
            catch (Exception)
            {
            }
        }
    }
}
