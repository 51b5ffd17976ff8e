/*
 * Serves request/response operations over a customer database: login sessions with a GUID ticket
 * and an online flag, user records, form types, integration definitions, license parameters, saved
 * view data, chat messages and groups, web API records, and a copied test database. Each operation
 * builds its connection string from request.Base; most then call SetContextUser and WriteLog
 * before touching data. Failures are caught per method, added to the response and passed to
 * Tools.LogYaz rather than thrown. The method names given to WriteLog ("UserService.Login",
 * "UserService.LogOff") are the same texts that the last-login and activity queries match in the
 * service log table. The Save methods share one pattern: open a transaction, insert when the id is
 * 0 and update otherwise, roll back on a zero result or error, and commit only at the end.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Globalization;
using System.Linq;
using System.Web;
using TELLERA.Repository.Classes;
using Tellera.Manager.Service.Base;
using Tellera.Manager.Service.Contracts;
using Tellera.Manager.Service.Messages.Request;
using Tellera.Manager.Service.Messages.Response;
using OpenPop.Mime.Header;
using System.IO;
using OpenPop.Mime;
using Tellera.Manager.Service.ModelService;
using Tellera.Manager.Service.Models.Designer;
using System.Runtime.Serialization.Formatters.Binary;

namespace Tellera.Manager.Service.Services
{
    /// <summary>
    /// The attribute lets the WCF host run this service in ASP.NET compatibility mode without
    /// requiring it, so the class can be hosted with that mode switched on or off.
    /// </summary>
    [System.ServiceModel.Activation.AspNetCompatibilityRequirements(RequirementsMode = System.ServiceModel.Activation.AspNetCompatibilityRequirementsMode.Allowed)]
    public class UserService : BaseService, IUserService
    {
        /// <summary>
        /// Kullanıcı login 
        /// 0 ana bilgilere
        /// 1 işlemler tam
        /// 2 sadece sabit bilgiler
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public UserResponse Login(UserRequest request)
        {
            // A login succeeds by storing a fresh GUID as the user's ticket and returning it in
            // AuthTicket. The steps run in this order: resolve the customer, build the connection,
            // load the user, refuse an already online user, check the manager account for email
            // confirmations, write the log, then store the ticket. Any exception, including the
            // SecurityException raised for a missing or offline manager, ends in the catch, so the
            // caller gets an error and no ticket.
            var response = new UserResponse();
            OctopusCustomers tmpCustomer;
            // When a customer id is given, that customer's id, connection type, URL and SQL
            // credentials replace the values on the request, and this happens before the
            // connection string is built from request.Base.
            if (request.CustomerID > 0)
            {
                tmpCustomer = Tools.GetCustomerID(request.CustomerID, request.UserId);
                request.CustomerID = tmpCustomer.CustomerID;
                request.CustomerType = tmpCustomer.CustomerConnectType;
                request.CustomerUrl = tmpCustomer.CustomerConnectUrl;
                request.CustomerSqlUser = tmpCustomer.CustomerSqlUserName;
                request.CustomerSqlUserPsw = tmpCustomer.CustomerSqlUserPsw;
            }
            var connStr = Tools.GetConnectionString(request.Base, false);
            try
            {
                var repository = new Repository<OctopusClientUsers>(connStr);
                // The GUID is made up front but written to the user row only after every check has
                // passed, so a refused login leaves the stored ticket unchanged.
                var tempGuid = System.Guid.NewGuid().ToString();
                var user = repository.GetById("", "UserID = " + request.UserId, 0, true, null).ResultT;
                var userOnlineErrorMessage = "Kullanıcı şu anda sistemde görünüyor.";
                var loginAgainMessage = "Yinede giriş yapmak istiyormusunuz?";
                var unauthorizedMessage = "Yinede giriş yapmak istiyormusunuz?";
                // The Turkish texts are the default. Only the exact value "en-US" switches to
                // English, so "en-GB", "tr-TR" or a null language all keep the Turkish messages.
                if (request.lang == "en-US")
                {
                    userOnlineErrorMessage = "The user looks at the moment the system.";
                    loginAgainMessage = "Do you want to log in again?";
                    unauthorizedMessage = "Unauthorized user access. The system administrator could have taken you from the system.";
                }
                // This check blocks a second session for the same user only when Type is 0 and the
                // login is not an email confirmation. In that case it returns two UserOnline
                // messages and no ticket. A retry with another Type value skips the check, and the
                // update at the end then overwrites the ticket held by the earlier session.
                if (user.UserOnline && request.Type == 0 && request.LoginType != LoginType.EmailConfirmation)
                {
                    response.AddResponseMessage(userOnlineErrorMessage, RestResponseMessageType.UserOnline);
                    response.AddResponseMessage(loginAgainMessage, RestResponseMessageType.UserOnline);
                    return response;
                }
                // Email-confirmation logins skip the online check. When a manager user id is
                // present, they also require that manager account to exist and be online in the
                // database named by the "connection" app setting, which is a different database
                // from the customer connection above.
                if (request.LoginType == LoginType.EmailConfirmation && request.manageruserid>0)
                {
                    var managerConnStr = ConfigurationManager.AppSettings["connection"];
                    var managerUserRepository = new Repository<OctopusManagerUsers>(managerConnStr);
                    var managerUser = managerUserRepository.GetById("", "UserID = " + request.manageruserid, 0, true, null).ResultT;
                    if (managerUser == null || !managerUser.UserOnline) throw new System.Security.SecurityException(unauthorizedMessage);
                }
               
                // The name passed here is "UserService.Login". GetUsers, GetUserList and
                // GetUserActivity match that exact text in the Methods column of
                // OCTOPOD_SERVICES_LOGS, so renaming this class or method changes what those
                // queries find.
                WriteLog(GetType().Name + "." + System.Reflection.MethodBase.GetCurrentMethod().Name, connStr, request.CustomerID, request.UserId);
                // The ticket and the online flag are written in one statement. Any earlier ticket
                // is replaced, so the row keeps only the ticket from the most recent login.
                repository.Update("Update OCTOPOD_CLIENT_USERS set UserAuthTicket = '" + tempGuid + "' , UserOnline = 1 where UserID = " + request.UserId, true);
                response.AuthTicket = tempGuid;
            }
            catch (Exception exc)
            {

                // Errors go into the response instead of propagating, so WCF callers must check
                // the response for errors. The message is also passed to Tools.LogYaz along with
                // the connection and the caller's user id.
                response.AddError(exc);
                Tools.LogYaz(exc.Message, connStr, request.UserId);
            }

            return response;
        }
        /// <summary>
        /// Kullanıcı çık
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public UserResponse LogOff(UserRequest request)
        {
            // LogOff resolves the customer in the same way as Login, then blanks the ticket and
            // sets UserOnline to 0. After that, a Type 0 login for this user passes the online
            // check again. WriteLog runs before the update, so the attempt is logged as
            // "UserService.LogOff" even if the update then fails, and GetUserActivity lists these
            // entries.
            var response = new UserResponse();
            OctopusCustomers tmpCustomer;
            if (request.CustomerID > 0)
            {
                tmpCustomer = Tools.GetCustomerID(request.CustomerID, request.UserId);
                request.CustomerID = tmpCustomer.CustomerID;
                request.CustomerType = tmpCustomer.CustomerConnectType;
                request.CustomerUrl = tmpCustomer.CustomerConnectUrl;
                request.CustomerSqlUser = tmpCustomer.CustomerSqlUserName;
                request.CustomerSqlUserPsw = tmpCustomer.CustomerSqlUserPsw;
            }
            var connStr = Tools.GetConnectionString(request.Base, false);
            try
            {
                WriteLog(GetType().Name + "." + System.Reflection.MethodBase.GetCurrentMethod().Name, connStr, request.CustomerID, request.UserId);
                var repository = new Repository<OctopusClientUsers>(connStr);
                repository.Update("Update OCTOPOD_CLIENT_USERS set UserAuthTicket = '' , UserOnline = 0 where UserID = " + request.UserId, true);
            }
            catch (Exception exc)
            {
                response.AddError(exc);
                Tools.LogYaz(exc.Message, connStr, request.UserId);
            }

            return response;
        }

        /// <summary>
        /// kullanıcı ekleme ve düzenleme
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public UserResponse SaveUsers(UserRequest request)
        {
            // Inserts or updates one user inside a single repository transaction and returns the
            // record id in response.Id.
            var response = new UserResponse();
            var connStr = Tools.GetConnectionString(request.Base, false);
            // The repository is created before the try block so the catch can roll back the
            // transaction opened on it.
            var repository = new Repository<OctopusClientUsers>(connStr);
            try
            {
                SetContextUser(request, connStr);
                WriteLog(GetType().Name + "." + System.Reflection.MethodBase.GetCurrentMethod().Name, connStr, request.CustomerID, request.UserId);
                repository.dbprovider.ConTranOpen();
                int resultid = 0;
                // The menu text and the base64 image string are stored as UTF-8 bytes, and
                // GetUserID and GetUsers decode them back. If either string is null, GetBytes
                // throws ArgumentNullException, which lands in the catch and rolls the transaction
                // back.
                request.Users.UserMenu = System.Text.Encoding.UTF8.GetBytes(request.Users.UserMenuStr);
                request.Users.UserImage = System.Text.Encoding.UTF8.GetBytes(request.Users.UserImageBase64);
                // A UserID of 0 marks a new user. Only inserts stamp CreateDate; updates touch
                // UpdateDate alone.
                if (request.Users.UserID == 0)
                {
                    request.Users.CreateDate = DateTime.Now;
                    request.Users.UpdateDate = DateTime.Now;
                    resultid = repository.Save(request.Users, false, true, "").ResultInt;
                }
                else
                {
                    request.Users.UpdateDate = DateTime.Now;
                    resultid = repository.Update(request.Users, false).ResultInt;
                    // A positive update result is replaced by the user's own id, so response.Id
                    // holds the record id in both branches. For example, updating user 42 with any
                    // positive result gives Id 42.
                    if (resultid > 0) resultid = request.Users.UserID;

                }
                // A zero result from either the insert or the update counts as failure. The
                // transaction is rolled back and a fixed Turkish error message is returned, so a
                // commit happens only for a non-zero id.
                if (resultid == 0)
                {
                    repository.dbprovider.ConTranRollBack();
                    response.AddError("Kayıt İşlemi Yapılırken Hata Oluştu");
                    return response;
                }
                repository.dbprovider.ConTranCommit();
                response.Id = resultid;

            }
            catch (Exception exc)
            {
                repository.dbprovider.ConTranRollBack();
                response.AddError(exc);
                Tools.LogYaz(exc.Message, connStr, request.UserId);
            }

            return response;
        }
        /// <summary>
        /// Kullanıcı listeleri
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public UserResponse GetUsers(UserRequest request)
        {
            // Returns every user row with its menu bytes decoded back to text. When GetLastDate is
            // set, each user costs one more query, so 50 users mean 50 extra log lookups.
            var response = new UserResponse();
            var connStr = Tools.GetConnectionString(request.Base, false);
            try
            {
                SetContextUser(request, connStr);
                WriteLog(GetType().Name + "." + System.Reflection.MethodBase.GetCurrentMethod().Name, connStr, request.CustomerID, request.UserId);
                var repository = new Repository<OctopusClientUsers>(connStr);
                var tmpUsers = repository.GetAll().ResultList;
                foreach (var tmpuser in tmpUsers)
                {
                    tmpuser.UserMenuStr = System.Text.Encoding.UTF8.GetString(tmpuser.UserMenu);
                    if (request.GetLastDate)
                    {
                        var repositoryLog = new Repository<OctopusServiceLogs>(connStr);
                        // The query takes the newest "UserService.Login" log row for this user and
                        // the request's customer. WITH (NOLOCK) reads without waiting on locks,
                        // and TOP 1 with descending CreateDate picks the latest entry, whose date
                        // becomes UserLastEntrDate.
                        var tmpLog = repositoryLog.GetById("select top 1 * from OCTOPOD_SERVICES_LOGS WITH (NOLOCK) where UserID = " + tmpuser.UserID + " and CustomerID = " + request.CustomerID + " and Methods = 'UserService.Login' order by CreateDate desc", "", 0, true,null).ResultT;
                        tmpuser.UserLastEntrDate = tmpLog.CreateDate;
                    }
                }
                response.UserList = tmpUsers;
            }
            catch (Exception exc)
            {
                response.AddError(exc);
                Tools.LogYaz(exc.Message, connStr, request.UserId);
            }

            return response;
        }
        /// <summary>
        /// Kullanıcı listeleri
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public UserResponse GetUserList(UserRequest request)
        {
            // Works like GetUsers but over the OctopusClientUsersList entity. It skips the menu
            // decoding and puts its result in ActiveUserList instead of UserList.
            var response = new UserResponse();
            var connStr = Tools.GetConnectionString(request.Base, false);
            try
            {
                SetContextUser(request, connStr);
                WriteLog(GetType().Name + "." + System.Reflection.MethodBase.GetCurrentMethod().Name, connStr, request.CustomerID, request.UserId);
                var repository = new Repository<OctopusClientUsersList>(connStr);
                var tmpUsers = repository.GetAll().ResultList;
                foreach (var tmpuser in tmpUsers)
                {
                    if (request.GetLastDate)
                    {
                        var repositoryLog = new Repository<OctopusServiceLogs>(connStr);
                        var tmpLog = repositoryLog.GetById("select top 1 * from OCTOPOD_SERVICES_LOGS WITH (NOLOCK) where UserID = " + tmpuser.UserID + " and CustomerID = " + request.CustomerID + " and Methods = 'UserService.Login' order by CreateDate desc", "", 0, true, null).ResultT;
                        tmpuser.UserLastEntrDate = tmpLog.CreateDate;
                    }
                }
                response.ActiveUserList = tmpUsers;
            }
            catch (Exception exc)
            {
                response.AddError(exc);
                Tools.LogYaz(exc.Message, connStr, request.UserId);
            }

            return response;
        }
        /// <summary>
        /// Kullanıcı şifre değiştirme
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public UserResponse ChangeUserPsw(UserRequest request)
        {
            // The new password travels in request.usersid and is applied to the caller's own
            // UserId. Both values go in as parameters. Id is set to 1 as soon as the update
            // returns without an exception, whatever number of rows it touched.
            var response = new UserResponse();
            var connStr = Tools.GetConnectionString(request.Base, false);
            try
            {
                SetContextUser(request, connStr);
                WriteLog(GetType().Name + "." + System.Reflection.MethodBase.GetCurrentMethod().Name, connStr, request.CustomerID, request.UserId);
                var repository = new Repository<OctopusProject>(connStr);
                var tmpparam = new Dictionary<string, object>
                {
                    {"@UserID",request.UserId},
                    {"@UserPassword",request.usersid},
                };
                repository.Update("Update OCTOPOD_CLIENT_USERS set UserPassword = @UserPassword  where UserID = @UserID", true, tmpparam);
                response.Id = 1;

            }
            catch (Exception exc)
            {
                response.AddError(exc);
                Tools.LogYaz(exc.Message, connStr, request.UserId);
            }

            return response;
        }
        /// <summary>
        /// Kullanıcı ıd ye göre
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public UserResponse GetUserID(UserRequest request)
        {
            // Users starts as a blank record stamped with the current time, so response.Users is
            // not null even when the catch runs.
            var response = new UserResponse { Users = new OctopusClientUsers { UserLastEntrDate = DateTime.Now } };
            // tmpdbname stays empty unless the customer has connect type 0 and a non-empty URL. In
            // that case the URL is handed to Tools.GetUserDbControl, which runs before the
            // connection string is built.
            var tmpdbname = "";
            if (request.CustomerID > 0)
            {
                var tmpcus = Tools.GetCustomerID(request.CustomerID, request.UserId);
                if (tmpcus.CustomerConnectType == 0 && !string.IsNullOrEmpty(tmpcus.CustomerConnectUrl)) tmpdbname = tmpcus.CustomerConnectUrl;
                request.CustomerID = tmpcus.CustomerID;
                request.CustomerType = tmpcus.CustomerConnectType;
                request.CustomerUrl = tmpcus.CustomerConnectUrl;
                request.CustomerSqlUser = tmpcus.CustomerSqlUserName;
                request.CustomerSqlUserPsw = tmpcus.CustomerSqlUserPsw;
            }
            Tools.GetUserDbControl(tmpdbname);
            var connStr = Tools.GetConnectionString(request.Base, false);
            try
            {
                var repository = new Repository<OctopusClientUsers>(connStr);
                var tmplogin = new OctopusClientUsers();
                var tmpusers = repository.GetAll().ResultList;
                const string defaultUserImage = "data:image/png;base64,iVBORw0KGgoAAAANSUhEUgAAADIAAAAyBAMAAADsEZWCAAAAElBMVEXR0dGqqqrCwsKysrK5ubnKysqGpJ8RAAAAtUlEQVQ4y72TMQ7CMAxFTaAH+CnsKRI7QepOBvZWgvtfBaESSv1jKRKob32K/W238iOP40lKuATAC9NEvLiy6TBxoSdvwa+2WVCrER+USbMJSxNhNcLMeW3D2UwTzEkHWnXG3FsrtdVg760qdW22nXltSRSNyolmVIPyZ+XJNOo6HGEQo9xeLOP/ZDZmH9t0VmqHiZ5WkNThWKBdKBfxxa1wUP3n34GycmD6vH4m5CbEIc/OyBPDUSvwZuB80QAAAABJRU5ErkJggg==";
                // If the user table has no rows at all, one active manager account is inserted
                // with the default image and an empty menu, so a new database has an account to
                // log in with.
                if (tmpusers.Count == 0)
                {
                    var newuser = new OctopusClientUsers { CreateDate = DateTime.Now, UserName = "admin", UserFullName = "admin", UserManager = true, UserActive = true, UserImage = System.Text.Encoding.UTF8.GetBytes(defaultUserImage), UserMenu = new byte[] { }, UserPassword = "admin" };
                    repository.Save(newuser, true);
                }
                var userCondition = "";
                var tmpdic = new Dictionary<string, object>();
                // The lookup key is chosen in this order: a positive UserId selects by request.Id,
                // otherwise a non-empty mail selects by UserEmail, otherwise the search is by
                // UserName. For example, UserId 0, mail "" and Name "x" give "UserName =
                // @UserName".
                if (request.UserId > 0)
                {
                    userCondition = "UserID = " + request.Id;
                    tmpdic.Add("@UserID", request.Id);
                }
                else if (!string.IsNullOrEmpty(request.mail))
                {
                    userCondition = "UserEmail = @UserEmail";
                    tmpdic.Add("@UserEmail", request.mail);
                }
                else
                {
                    userCondition = "UserName = @UserName";
                    tmpdic.Add("@UserName", request.Name);
                }
                tmplogin = repository.GetById("", userCondition, 0, true, tmpdic).ResultT;
                // When a user is found and a mail address was given, the user name and password
                // are mailed to that address. The lock branch below is an else-if, so a request
                // with both a mail address and Type 1 only sends the mail.
                if (tmplogin.UserID > 0 && !string.IsNullOrEmpty(request.mail))
                    MailService.MailGonderYeni("Kullanıcı Bilgileri",
                        "Octopod kullanıcı bilgileri aşağıdaki gibidir:" + "<br/>" + "<br/>" + "Kullanıcı Adı :" +
                        tmplogin.UserName + "<br/>" + "Şifre :" + tmplogin.UserPassword, request.mail, "",
                        (int)Base.ModulType.Kullanici);
                else if (tmplogin.UserID > 0 && request.Type == 1)
                {
                    tmpdic.Clear();
                    // Type 1 is the lock signal: the account is set inactive and saved, and a
                    // notice goes to the email stored on the user. The notice mentions repeated
                    // wrong entries, but no attempt count is kept here; the caller decides when to
                    // send Type 1.
                    tmplogin.UserActive = false;
                    repository.Update(tmplogin, true);
                MailService.MailGonderYeni("Octopod Hatalı Kullanıcı Girişi",
                    "Kullanıcı bilgileriniz 3 veya daya fazla hatalı girildiği için hesabınız kapatılmıştır." + "</br>" + "Lütfen sistem yöneticisi ile iletişime geçiniz.", tmplogin.UserEmail, "", 
                    (int)Base.ModulType.Kullanici);
                }
                // This reverses the UTF-8 encoding done in SaveUsers. An empty or missing image
                // falls back to the default image constant, so the client always gets something to
                // display.
                if (tmplogin.UserMenu!=null) tmplogin.UserMenuStr = System.Text.Encoding.UTF8.GetString(tmplogin.UserMenu);
                if (tmplogin.UserImage != null) tmplogin.UserImageBase64 = System.Text.Encoding.UTF8.GetString(tmplogin.UserImage);
                if (string.IsNullOrEmpty(tmplogin.UserImageBase64)) tmplogin.UserImageBase64 = defaultUserImage;
                // Unlike GetUsers, the last-entry date here is simply the current time, not a
                // value read from the log table.
                tmplogin.UserLastEntrDate = DateTime.Now;
                response.Users = tmplogin;
            }
            catch (Exception exc)
            {
                response.AddError(exc);
                Tools.LogYaz(exc.Message, connStr, request.UserId);
            }

            return response;
        }
        /// <summary>
        /// Kullanıcı ıd ye göre
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public CustomerResponse GetUserMobileID(UserRequest request)
        {
            var response = new CustomerResponse();

            try
            {
            }
            catch (Exception exc)
            {
                response.AddError(exc.Message);
            }

            return response;
        }
        /// <summary>
        /// Kullanıcı sayısı
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public UserResponse GetActiveUserCount(UserRequest request)
        {
            // Counts every row with UserOnline = 1, the caller included, and returns the total in
            // Id. GetClientLicense runs a similar count but leaves the caller out.
            var response = new UserResponse();
            var connStr = Tools.GetConnectionString(request.Base, false);
            try
            {
                SetContextUser(request, connStr);
                WriteLog(GetType().Name + "." + System.Reflection.MethodBase.GetCurrentMethod().Name, connStr, request.CustomerID, request.UserId);
                var repository = new Repository<OctopusProject>(connStr);
                response.Id = repository.GetByInt("select COUNT(*) from OCTOPOD_CLIENT_USERS where UserOnline = 1", true, null).ResultInt;
            }
            catch (Exception exc)
            {
                response.AddError(exc);
                Tools.LogYaz(exc.Message, connStr, request.UserId);
            }
            return response;
        }
        /// <summary>
        /// Aktifken sistem dışı kula
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public UserResponse UsersOutOfSistem(UserRequest request)
        {
            var response = new UserResponse();
            var connStr = Tools.GetConnectionString(request.Base, false);
            try
            {
                SetContextUser(request, connStr);
                WriteLog(GetType().Name + "." + System.Reflection.MethodBase.GetCurrentMethod().Name, connStr, request.CustomerID, request.UserId);
                // usersid is a comma-separated list of user ids, and empty pieces are skipped:
                // "3,,7," updates users 3 and 7. Each id is updated by its own statement with no
                // transaction, so an exception part-way leaves the earlier users already logged
                // out. Id is set to 1 only after the loop ends.
                var usersid = request.usersid.Split(',');
                var repository = new Repository<OctopusProject>(connStr);
                foreach (var usid in usersid)
                {
                    if (string.IsNullOrEmpty(usid)) continue;
                    var tmpparam = new Dictionary<string, object>
                    {
                        {"@UserID",usid},
                    };
                    // Each listed user gets the same treatment as LogOff: a blank ticket and the
                    // online flag cleared. This lets that user pass Login's online check again.
                    repository.Update("Update OCTOPOD_CLIENT_USERS set UserAuthTicket = '' , UserOnline = 0 where UserID = @UserID", true, tmpparam);
                }
                response.Id = 1;
            }
            catch (Exception exc)
            {
                response.AddError(exc);
                Tools.LogYaz(exc.Message, connStr, request.UserId);
            }
            return response;
        }
        /// <summary>
        /// Kullanıcı sil
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public UserResponse DeleteUsers(UserRequest request)
        {
            var response = new UserResponse();
            var connStr = Tools.GetConnectionString(request.Base, false);
            try
            {
                SetContextUser(request, connStr);
                WriteLog(GetType().Name + "." + System.Reflection.MethodBase.GetCurrentMethod().Name, connStr, request.CustomerID, request.UserId);
                var repository = new Repository<OctopusClientUsers>(connStr);
                // The user to delete comes from request.Id; UserId identifies the caller and is
                // used only for logging. Id receives whatever Delete reports.
                response.Id = repository.Delete("Delete From OCTOPOD_CLIENT_USERS Where UserID = " + request.Id, true).ResultInt;
            }
            catch (Exception exc)
            {
                response.AddError(exc);
                Tools.LogYaz(exc.Message, connStr, request.UserId);
            }
            return response;
        }
        /// <summary>
        /// Önceki sonraki
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public UserResponse PreviousNextUser(UserRequest request)
        {
            var response = new UserResponse();
            var connStr = Tools.GetConnectionString(request.Base, false);
            try
            {
                SetContextUser(request, connStr);
                WriteLog(GetType().Name + "." + System.Reflection.MethodBase.GetCurrentMethod().Name, connStr, request.CustomerID, request.UserId);
                var repository = new Repository<OctopusClientUsers>(connStr);
                // Used for record navigation. Type 1 asks for the smallest UserID above
                // request.Id, and any other Type asks for the largest one below it; isnull turns
                // "no such row" into 0. With ids 2, 5 and 9 and Id 5, previous gives 2 and next
                // gives 9. Next from 9 and previous from 2 both give 0, and next from Id 0 gives
                // the first record.
                var sql = "select isnull(MAX(UserID),0) from OCTOPOD_CLIENT_USERS  WITH (NOLOCK) where UserID < " + request.Id;
                if (request.Type == 1) sql = "select isnull(MIN(UserID),0) from OCTOPOD_CLIENT_USERS WITH (NOLOCK) where UserID > " + request.Id;
                response.Id = repository.GetByInt(sql, true, null).ResultInt;
            }
            catch (Exception exc)
            {
                response.AddError(exc);
                Tools.LogYaz(exc.Message, connStr, request.UserId);
            }
            return response;
        }
        /// <summary>
        /// Kullanıcı işlemleri
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public UserResponse GetUserInformationList(UserRequest request)
        {
            var response = new UserResponse();
            var connStr = Tools.GetConnectionString(request.Base, false);
            try
            {
                SetContextUser(request, connStr);
                WriteLog(GetType().Name + "." + System.Reflection.MethodBase.GetCurrentMethod().Name, connStr, request.CustomerID, request.UserId);
                var repository = new Repository<OctopusWorkFlows>(connStr);
                // A flow row counts as a pending task when all of these hold: it is assigned to
                // the caller, its FlowState is 0, no 'a25' row exists for the same project, form
                // and document, and the newest unassigned row (highest FlowID with FlowUserID 0)
                // for the same item also has state 0. If no unassigned row exists, that subquery
                // yields NULL, "= 0" is not true, and the task drops out. The alias FS names the
                // outer table for the correlated subqueries.
                var tmpsql = "FlowUserID = " + request.UserId
                    + @" and FlowState = 0 and (select COUNT(*) from OCTOPOD_WORK_FLOWS FL WITH (NOLOCK) where FlowProses = 'a25' and FL.FlowProjectID = FS.FlowProjectID and FL.FlowFormName = FS.FlowFormName and FL.FlowDocumentID = FS.FlowDocumentID ) = 0 and (select top 1 FlowState from OCTOPOD_WORK_FLOWS FL WITH (NOLOCK) where  FL.FlowProjectID = FS.FlowProjectID and FL.FlowFormName = FS.FlowFormName and FL.FlowDocumentID = FS.FlowDocumentID and FL.FlowItemName = FS.FlowItemName and FL.FlowUserID = 0 order by FL.FlowID desc) = 0";
                var tmplist = repository.GetAll("", tmpsql, "", "FS", null).ResultList;
                // Grouping by project means Tools.GetProjectID loads each project definition only
                // once. For example, 10 tasks spread over 2 projects cause 2 loads.
                var tmpgrouplist = tmplist.GroupBy(g => g.FlowProjectID);
                foreach (var p in tmpgrouplist)
                {
                    var tmpform = Tools.GetProjectID(p.Key, false, request.UserId, connStr);
                    foreach (var l in tmplist.Where(w => w.FlowProjectID.Equals(p.Key)))
                    {
                        var frm = tmpform.Detail.Forms.FirstOrDefault(s => s.Name.Equals(l.FlowFormName));
                        // The display name is the form's Help text when the form exists in the
                        // project and Help is non-empty; otherwise it is the raw form name. If no
                        // form matches, frm?.Help is null, so the raw name is used and frm.Help is
                        // never read.
                        l.FlowFormDisplayName = string.IsNullOrEmpty(frm?.Help) ? l.FlowFormName : frm.Help;
                    }
                    
                }
                response.WorkFlowses = tmplist;
            }
            catch (Exception exc)
            {
                response.AddError(exc);
                Tools.LogYaz(exc.Message, connStr, request.UserId);
            }
            return response;
        }
        /// <summary>
        /// İş akışı ID bazlı getir
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public UserResponse GetWorkFlowActionID(UserRequest request)
        {
            var response = new UserResponse();
            var connStr = Tools.GetConnectionString(request.Base, false);
            try
            {
                SetContextUser(request, connStr);
                WriteLog(GetType().Name + "." + System.Reflection.MethodBase.GetCurrentMethod().Name, connStr, request.CustomerID, request.UserId);
                var repository = new Repository<OctopusWorkFlows>(connStr);
                // Loads a single work-flow row by its FlowID, which is taken from request.Id.
                response.WorkFlow = repository.GetById("", "FlowID=" + request.Id, 0, true, null).ResultT;
            }
            catch (Exception exc)
            {
                response.AddError(exc);
                Tools.LogYaz(exc.Message, connStr, request.UserId);
            }
            return response;
        }
        /// <summary>
        /// sayfa tipi kaydetme
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public UserResponse SaveFormType(UserRequest request)
        {
            // Upserts a form type with the same transaction pattern as SaveUsers, keyed on
            // FormTypeID. A positive update result is replaced by the FormTypeID, and a zero
            // result rolls back with an error.
            var response = new UserResponse();
            var connStr = Tools.GetConnectionString(request.Base, false);
            var repository = new Repository<OctopusFormTypes>(connStr);
            try
            {
                SetContextUser(request, connStr);
                WriteLog(GetType().Name + "." + System.Reflection.MethodBase.GetCurrentMethod().Name, connStr, request.CustomerID, request.UserId);
                repository.dbprovider.ConTranOpen();
                int resultid = 0;
                if (request.FormTypes.FormTypeID == 0)
                {
                    request.FormTypes.CreateDate = DateTime.Now;
                    request.FormTypes.UpdateDate = DateTime.Now;
                    resultid = repository.Save(request.FormTypes, false, true, "").ResultInt;
                }
                else
                {
                    request.FormTypes.UpdateDate = DateTime.Now;
                    resultid = repository.Update(request.FormTypes, false).ResultInt;
                    if (resultid > 0) resultid = request.FormTypes.FormTypeID;

                }
                if (resultid == 0)
                {
                    repository.dbprovider.ConTranRollBack();
                    response.AddError("Kayıt İşlemi Yapılırken Hata Oluştu.");
                    return response;
                }
                repository.dbprovider.ConTranCommit();
                response.Id = resultid;

            }
            catch (Exception exc)
            {
                repository.dbprovider.ConTranRollBack();
                response.AddError(exc);
                Tools.LogYaz(exc.Message, connStr, request.UserId);
            }

            return response;
        }
        /// <summary>
        /// Tipler
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public UserResponse GetFormType(UserRequest request)
        {
            var response = new UserResponse();
            var connStr = Tools.GetConnectionString(request.Base, false);
            try
            {
                SetContextUser(request, connStr);
                WriteLog(GetType().Name + "." + System.Reflection.MethodBase.GetCurrentMethod().Name, connStr, request.CustomerID, request.UserId);
                var repository = new Repository<OctopusFormTypes>(connStr);
                // A projectid of 0 leaves the condition empty, so the form types of every project
                // are returned.
                var tmpsql = request.projectid == 0 ? "" : " ProjectID = " + request.projectid;
                response.OctopusFormTypeses = repository.GetAll("", tmpsql, "", "", null).ResultList;
            }
            catch (Exception exc)
            {
                response.AddError(exc);
                Tools.LogYaz(exc.Message, connStr, request.UserId);
            }
            return response;
        }
        /// <summary>
        /// Sayfa tipi ID bazlı getir
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public UserResponse GetFormTypeID(UserRequest request)
        {
            var response = new UserResponse();
            var connStr = Tools.GetConnectionString(request.Base, false);
            try
            {
                SetContextUser(request, connStr);
                WriteLog(GetType().Name + "." + System.Reflection.MethodBase.GetCurrentMethod().Name, connStr, request.CustomerID, request.UserId);
                var repository = new Repository<OctopusFormTypes>(connStr);
                var tmpparam = new Dictionary<string, object>
                {
                    {"@FormName",request.formname ?? ""},
                };
                // When Id is positive, the lookup is by primary key. Otherwise it matches the
                // project plus the form name, bound as a parameter, with a null name searched as
                // an empty string.
                response.FormTypes = request.Id > 0 ? repository.GetById("", "FormTypeID = " + request.Id, 0, true, null).ResultT : repository.GetById("", "ProjectID = " + request.projectid + " and FormName = @FormName", 0, true, tmpparam).ResultT;
            }
            catch (Exception exc)
            {
                response.AddError(exc);
                Tools.LogYaz(exc.Message, connStr, request.UserId);
            }
            return response;
        }
        /// <summary>
        /// Projeid
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public UserResponse GetFormTypeIDProject(UserRequest request)
        {
            var response = new UserResponse();
            var connStr = Tools.GetConnectionString(request.Base, false);
            try
            {
                SetContextUser(request, connStr);
                WriteLog(GetType().Name + "." + System.Reflection.MethodBase.GetCurrentMethod().Name, connStr, request.CustomerID, request.UserId);
                var repository = new Repository<OctopusFormTypes>(connStr);
                var tmpgelen = repository.GetAll("", "ProjectID = " + request.projectid, "", "", null).ResultList;
                var tmpFormTypestr = "";
                foreach (var tmp in tmpgelen)
                {
                    // Each FormType is followed by a newline. For example, "A" and "B" give
                    // "A\nB\n", and no rows give an empty string. The result is returned in the
                    // DataTableMobile field.
                    tmpFormTypestr = tmpFormTypestr + tmp.FormType + "\n";
                }
                response.DataTableMobile = tmpFormTypestr;

            }
            catch (Exception exc)
            {
                response.AddError(exc);
                Tools.LogYaz(exc.Message, connStr, request.UserId);
            }
            return response;
        }
        /// <summary>
        /// Sayfa tipi sil
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public UserResponse DeleteFormType(UserRequest request)
        {
            var response = new UserResponse();
            var connStr = Tools.GetConnectionString(request.Base, false);
            try
            {
                SetContextUser(request, connStr);
                WriteLog(GetType().Name + "." + System.Reflection.MethodBase.GetCurrentMethod().Name, connStr, request.CustomerID, request.UserId);
                var repository = new Repository<OctopusFormTypes>(connStr);
                var tmpsql = "Delete From OCTOPOD_FORM_TYPES Where FormTypeID = " + request.Id;
                // An Id of 0 switches to deleting by project and form name, which removes every
                // matching row. Single quotes in the name are doubled so a value like a'b stays
                // inside the SQL literal; a null name is treated as empty.
                if (request.Id == 0) tmpsql = "Delete From OCTOPOD_FORM_TYPES Where ProjectID = " + request.projectid + " and FormName = '" + (request.formname ?? "").Replace("'", "''") + "'";
                response.Id = repository.Delete(tmpsql, true).ResultInt;
            }
            catch (Exception exc)
            {
                response.AddError(exc);
                Tools.LogYaz(exc.Message, connStr, request.UserId);
            }
            return response;
        }
        /// <summary>
        /// Önceki sonraki kayıt
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public UserResponse PreviousNextFormType(UserRequest request)
        {
            var response = new UserResponse();
            var connStr = Tools.GetConnectionString(request.Base, false);
            try
            {
                SetContextUser(request, connStr);
                WriteLog(GetType().Name + "." + System.Reflection.MethodBase.GetCurrentMethod().Name, connStr, request.CustomerID, request.UserId);
                var repository = new Repository<OctopusFormTypes>(connStr);
                // Navigates like PreviousNextUser but over FormTypeID: Type 1 gives the next id,
                // any other Type the previous one, and 0 when there is none.
                var sql = "select isnull(MAX(FormTypeID),0) from OCTOPOD_FORM_TYPES WITH (NOLOCK) where  FormTypeID < " + request.Id;
                if (request.Type == 1) sql = "select isnull(MIN(FormTypeID),0) from OCTOPOD_FORM_TYPES WITH (NOLOCK) where  FormTypeID > " + request.Id;
                response.Id = repository.GetByInt(sql, true, null).ResultInt;
            }
            catch (Exception exc)
            {
                response.AddError(exc);
                Tools.LogYaz(exc.Message, connStr, request.UserId);
            }
            return response;
        }
        /// <summary>
        /// aktarım kaydetme
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public UserResponse SaveIntegration(UserRequest request)
        {
            var response = new UserResponse();
            var connStr = Tools.GetConnectionString(request.Base, false);
            var repository = new Repository<OctopusIntegration>(connStr);
            try
            {
                SetContextUser(request, connStr);
                WriteLog(GetType().Name + "." + System.Reflection.MethodBase.GetCurrentMethod().Name, connStr, request.CustomerID, request.UserId);
                repository.dbprovider.ConTranOpen();
                int resultid = 0;
                // The Details list is stored as a BinaryFormatter blob in IntegrationData. The
                // Simple assembly style records only the assembly's simple name, so reading the
                // blob back does not depend on a matching assembly version. GetIntegration
                // reverses this with the binder declared below.
                var formatter = new BinaryFormatter();
                formatter.AssemblyFormat = System.Runtime.Serialization.Formatters.FormatterAssemblyStyle.Simple;
                byte[] array;
                using (var ms1 = new MemoryStream())
                {
                    formatter.Serialize(ms1, request.OctopusIntegration.Details);
                    array = ms1.ToArray();
                }
                request.OctopusIntegration.IntegrationData = array;
                // The upsert is keyed on IntegrationID. Unlike the other Save methods, no create
                // or update dates are stamped here.
                if (request.OctopusIntegration.IntegrationID == 0)
                {

                    resultid = repository.Save(request.OctopusIntegration, false, true, "").ResultInt;
                }
                else
                {
                    resultid = repository.Update(request.OctopusIntegration, false).ResultInt;
                    if (resultid > 0) resultid = request.OctopusIntegration.IntegrationID;

                }
                if (resultid == 0)
                {
                    repository.dbprovider.ConTranRollBack();
                    response.AddError("Kayıt İşlemi Yapılırken Hata Oluştu.");
                    return response;
                }
                repository.dbprovider.ConTranCommit();
                response.Id = resultid;

            }
            catch (Exception exc)
            {
                repository.dbprovider.ConTranRollBack();
                response.AddError(exc);
                Tools.LogYaz(exc.Message, connStr, request.UserId);
            }

            return response;
        }
        /// <summary>
        /// Transfer
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public UserResponse GetIntegration(UserRequest request)
        {
            var response = new UserResponse();
            var connStr = Tools.GetConnectionString(request.Base, false);
            try
            {
                SetContextUser(request, connStr);
                WriteLog(GetType().Name + "." + System.Reflection.MethodBase.GetCurrentMethod().Name, connStr, request.CustomerID, request.UserId);
                var repository = new Repository<OctopusIntegration>(connStr);
                var integrations = repository.GetAll().ResultList;
                // Each row's blob is deserialized into a fresh Details list. If one blob fails to
                // deserialize, the exception aborts the whole listing through the catch, and
                // OctopusIntegrations stays unset.
                foreach (var integration in integrations)
                {
                    integration.Details = new List<OctopusIntegrationDetail>();
                    using (var memoryStream = new MemoryStream(integration.IntegrationData))
                    {
                        var bf = new BinaryFormatter();
                        bf.AssemblyFormat = System.Runtime.Serialization.Formatters.FormatterAssemblyStyle.Simple;
                        // The binder rewrites type and assembly names before they are resolved, so
                        // blobs that name types under another namespace prefix still load.
                        bf.Binder = new PreMergeToMergedDeserializationBinder();
                        integration.Details.AddRange((List<OctopusIntegrationDetail>)bf.Deserialize(memoryStream));
                    }

                }
                response.OctopusIntegrations = integrations;
            }
            catch (Exception exc)
            {
                response.AddError(exc);
                Tools.LogYaz(exc.Message, connStr, request.UserId);
            }
            return response;
        }
        /// <summary>
        /// Aktarım ID bazlı
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public UserResponse GetIntegrationID(UserRequest request)
        {
            var response = new UserResponse();
            var connStr = Tools.GetConnectionString(request.Base, false);
            try
            {
                SetContextUser(request, connStr);
                WriteLog(GetType().Name + "." + System.Reflection.MethodBase.GetCurrentMethod().Name, connStr, request.CustomerID, request.UserId);
                // The lookup by form name, id and project is done in Tools.GetIntegrationID, which
                // receives this request's connection string.
                response.OctopusIntegration = Tools.GetIntegrationID(request.formname, request.Id, request.UserId, request.projectid, connStr);
            }
            catch (Exception exc)
            {
                response.AddError(exc);
                Tools.LogYaz(exc.Message, connStr, request.UserId);
            }
            return response;
        }
        /// <summary>
        /// Aktarım sil
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public UserResponse DeleteIntegration(UserRequest request)
        {
            var response = new UserResponse();
            var connStr = Tools.GetConnectionString(request.Base, false);
            try
            {
                SetContextUser(request, connStr);
                WriteLog(GetType().Name + "." + System.Reflection.MethodBase.GetCurrentMethod().Name, connStr, request.CustomerID, request.UserId);
                var repository = new Repository<OctopusIntegration>(connStr);
                // Deletes one integration row by the id in request.Id and returns the repository's
                // result in Id.
                response.Id = repository.Delete("Delete From OCTOPOD_INTEGRATIONS Where IntegrationID = " + request.Id,
                    true).ResultInt;
            }
            catch (Exception exc)
            {
                response.AddError(exc);
                Tools.LogYaz(exc.Message, connStr, request.UserId);
            }
            return response;
        }
        /// <summary>
        /// Önceki sonraki kayıt
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public UserResponse PreviousNextIntegration(UserRequest request)
        {
            var response = new UserResponse();
            var connStr = Tools.GetConnectionString(request.Base, false);
            try
            {
                SetContextUser(request, connStr);
                WriteLog(GetType().Name + "." + System.Reflection.MethodBase.GetCurrentMethod().Name, connStr, request.CustomerID, request.UserId);
                var repository = new Repository<OctopusIntegration>(connStr);
                // Navigates over IntegrationID in the same way as the other PreviousNext methods,
                // returning 0 when there is no neighbouring record.
                var sql = "select isnull(MAX(IntegrationID),0) from OCTOPOD_INTEGRATIONS WITH (NOLOCK) where IntegrationID < " + request.Id;
                if (request.Type == 1) sql = "select isnull(MIN(IntegrationID),0) from OCTOPOD_INTEGRATIONS WITH (NOLOCK) where IntegrationID > " + request.Id;
                response.Id = repository.GetByInt(sql, true, null).ResultInt;
            }
            catch (Exception exc)
            {
                response.AddError(exc);
                Tools.LogYaz(exc.Message, connStr, request.UserId);
            }
            return response;
        }
        /// <summary>
        /// db listesi
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public UserResponse GetDbList(UserRequest request)
        {
            var response = new UserResponse();
            var connStr = Tools.GetConnectionString(request.Base, false);
            try
            {
                var repository = new Repository<TableColumnList>(connStr);
                // Lists the names from sys.databases that contain dbname, with quotes doubled. A
                // null or empty dbname gives '%%', which matches every database. The name fills
                // both columns because TableColumnList is reused here as a simple name/value pair.
                response.TableColumnLists = repository.GetAll("select name as COLUMN_NAME , name as DATA_TYPE from sys.databases where name like '%" + (request.dbname ?? "").Replace("'", "''") + "%'", "", "", "", null).ResultList;
            }
            catch (Exception exc)
            {
                response.AddError(exc);
                Tools.LogYaz(exc.Message, connStr, request.UserId);
            }
            return response;
        }
        /// <summary>
        /// Transfer Doc Listesi
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public UserResponse GetIntegrationDocumentList(UserRequest request)
        {
            var response = new UserResponse();
            var connStr = Tools.GetConnectionString(request.Base, false);
            try
            {
                // The credentials are taken from the connection string. Each ';'-separated part is
                // lower-cased; a part containing "uid" sets the user, and one containing
                // "password" or "psw" sets the password. The value is the text between the first
                // and second '='. For example, "uid=u1;password=p1" gives u1 and p1, while a part
                // spelled differently matches neither and leaves the value empty.
                var tmpUser = "";
                var tmpPsw = "";
                // The SqlConnection is never opened; it only parses the connection string to
                // supply DataSource as the server name.
                var conn = new System.Data.SqlClient.SqlConnection(connStr);
                var connParts = connStr.Split(';');
                var tmplist = new List<TableColumnList>();
                foreach (var connPart in connParts)
                {
                    if (connPart.ToLower().Contains("uid")) tmpUser = connPart.Split('=')[1];
                    if (connPart.ToLower().Contains("password") || connPart.ToLower().Contains("psw")) tmpPsw = connPart.Split('=')[1];
                }
                var integrationService = new ErpEntegration.Mikro.v15.MikroAppService();
                var service = new ErpEntegration.Mikro.v15.EntObjects.MikroEntService(integrationService);
                // Logs in to the ERP integration service using the server from the connection
                // string and the database named in request.dbname.
                var result = service.Login(conn.DataSource, request.dbname, tmpUser, tmpPsw, true);
                // On a failed login, the error is logged under user id 1 rather than the caller's
                // id, and an empty list is set so clients still get a non-null collection.
                if (result.ResultType == ErpEntegration.EntResultType.Fail)
                {

                    Tools.LogYaz(result.Exception.Message, connStr, 1);
                    response.AddError(result.Exception);
                    response.TableColumnLists = new List<TableColumnList>();
                    return response;
                }
                foreach (var tmpv in service.GetEntegrationObjects())
                {
                    // Each integration object becomes a label of the form "Name (Id)" with the id
                    // as an invariant-culture string. For example, name "Item" with id 12 gives
                    // "Item (12)" and "12".
                    tmplist.Add(new TableColumnList { COLUMN_NAME = tmpv.Name + " (" + tmpv.Id + ")", DATA_TYPE = tmpv.Id.ToString(CultureInfo.InvariantCulture) });
                }
                response.TableColumnLists = tmplist;
            }
            catch (Exception exc)
            {
                response.AddError(exc);
                Tools.LogYaz(exc.Message, connStr, request.UserId);
            }
            return response;
        }
        /// <summary>
        /// Transfer Col Liste
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public UserResponse GetDocumentColList(UserRequest request)
        {
            var response = new UserResponse();
            var connStr = Tools.GetConnectionString(request.Base, false);
            try
            {
                var tmpUser = "";
                var tmpPsw = "";
                var conn = new System.Data.SqlClient.SqlConnection(connStr);
                var connParts = connStr.Split(';');
                var tmplist = new List<OctopusIntegrationDetail>();
                foreach (var connPart in connParts)
                {
                    if (connPart.ToLower().Contains("uid")) tmpUser = connPart.Split('=')[1];
                    if (connPart.ToLower().Contains("password") || connPart.ToLower().Contains("psw")) tmpPsw = connPart.Split('=')[1];
                }
                var integrationService = new ErpEntegration.Mikro.v15.MikroAppService();
                var service = new ErpEntegration.Mikro.v15.EntObjects.MikroEntService(integrationService);
                var result = service.Login(conn.DataSource, request.dbname, tmpUser, tmpPsw, true);
                if (result.ResultType == ErpEntegration.EntResultType.Fail)
                {
                    Tools.LogYaz(result.Exception.Message, connStr, request.UserId);
                    response.AddError(result.Exception);
                    response.OctopusIntegrationDetails = new List<OctopusIntegrationDetail>();
                    return response;
                }
                // Loads the object chosen by documentid and flattens each of its top-level
                // datasets through GetColList. Each call starts a new list, and the results are
                // merged into tmplist.
                var docs = service.GetEntObj(request.documentid);
                foreach (var dataSet in docs.GetDataSetList())
                {
                    tmplist.AddRange(GetColList(dataSet, dataSet.FullName, new List<OctopusIntegrationDetail>()));
                }
                response.OctopusIntegrationDetails = tmplist;
            }
            catch (Exception exc)
            {
                response.AddError(exc);
                Tools.LogYaz(exc.Message, connStr, request.UserId);
            }
            return response;
        }

        private List<OctopusIntegrationDetail> GetColList(ErpEntegration.IEntDataSet ent, string fullname, List<OctopusIntegrationDetail> DcList)
        {

            // Works depth-first: a dataset's own properties come first, then each sub-dataset
            // recursively, with the same DcList passed down so all entries collect in one list,
            // which is returned. For example, "Head" with properties A and B and a sub-dataset
            // "Lines" with property C gives A and B tagged Head, then C tagged Lines. ColName and
            // DataType are left blank and zero.
            foreach (var prop in ent.GetProperties())
            {
                DcList.Add(new OctopusIntegrationDetail { IntegrationColFullName = prop.Name + " (" + prop.PropertyType.Name + ")", IntegrationColName = prop.Name, FullName = fullname, ColName = "", DataType = 0, IntegrationDataType = prop.PropertyType.Name });
            }

            foreach (var tmpds in ent.GetSubDataSets())
            {
                // The recursive call's return value is not needed because it is the same list
                // object that DcList already refers to.
                GetColList(tmpds, tmpds.FullName, DcList);
            }

            return DcList;

        }
        /// <summary>
        /// servis versiyonu
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public UserResponse GetServiceVersion(UserRequest request)
        {
            var response = new UserResponse();
            var connStr = Tools.GetConnectionString(request.Base, false);
            try
            {
                // Returns the four-part version of the assembly this service runs from. The
                // connection string is used only if logging an error is needed.
                response.Version = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();
            }
            catch (Exception exc)
            {
                response.AddError(exc);
                Tools.LogYaz(exc.Message, connStr, request.UserId);
            }
            return response;
        }

        /// <summary>
        /// Client lisans update
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public UserResponse UpdateClientLicense(UserRequest request)
        {
            var response = new UserResponse();
            var connStr = Tools.GetConnectionString(request.Base, false);
            try
            {
                // The response starts with blank params. If the request carries no params or no
                // Detail, nothing is written and the blank params come back with no error.
                response.OctopusParams = new OctopusParams { Detail = new OctopusParamsDetail() };
                if (request.OctopusParams != null)
                {
                    if (request.OctopusParams.Detail != null)
                    {
                        var repository = new Repository<OctopusParams>(connStr);
                        // The current row is read before the table is emptied, so its SystemStop
                        // flag and message carry over into the new row. Delete-all followed by one
                        // Save leaves OCTOPOD_PARAMS with a single row.
                        var tmpparam = repository.GetById("", "", 1, true, null).ResultT;
                        repository.Delete("Delete From OCTOPOD_PARAMS", true);
                        response.OctopusParams.Detail.CustomerID = request.OctopusParams.Detail.CustomerID;
                        response.OctopusParams.Detail.ProjectCount = request.OctopusParams.Detail.ProjectCount;
                        response.OctopusParams.Detail.FormCount = request.OctopusParams.Detail.FormCount;
                        response.OctopusParams.Detail.UserCount = request.OctopusParams.Detail.UserCount;
                        response.OctopusParams.Detail.TestDb = request.OctopusParams.Detail.TestDb;
                        // The counts and the test flag come from the request and the external IP
                        // from request.externalIP. The MAC address comes from the server running
                        // this code, and GetClientLicense later compares it to tie the license to
                        // this machine.
                        response.OctopusParams.Detail.ExternalIP = request.externalIP;
                        response.OctopusParams.Detail.MacAdress = Tools.GetMACAddress();
                        var formatter = new BinaryFormatter();
                        formatter.AssemblyFormat = System.Runtime.Serialization.Formatters.FormatterAssemblyStyle.Simple;
                        byte[] array;
                        using (var ms1 = new MemoryStream())
                        {
                            // The license detail is stored as a blob in the same way as
                            // integration details, and GetClientLicense reads it back through the
                            // same binder.
                            formatter.Serialize(ms1, response.OctopusParams.Detail);
                            array = ms1.ToArray();
                        }

                        response.OctopusParams.ParamData = array;
                        response.OctopusParams.SystemStop = tmpparam.SystemStop;
                        response.OctopusParams.SystemStopMessage = tmpparam.SystemStopMessage;
                        repository.Save(response.OctopusParams);
                    }

                }

            }
            catch (Exception exc)
            {
                // On an error, the params are replaced by a blank object without a Detail.
                response.OctopusParams = new OctopusParams();
                response.AddError(exc);
                Tools.LogYaz(exc.Message, connStr, request.UserId);
            }
            return response;
        }
        /// <summary>
        /// Client Lisans Geti.
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public UserResponse GetClientLicense(UserRequest request)
        {
            var response = new UserResponse();
            var connStr = Tools.GetConnectionString(request.Base, false);
            try
            {
                // The checks run in order: a license row exists, the MAC address matches (only
                // when ManagerClient is "0"), and a seat is free. The first check that fails adds
                // its error and returns the blank params. Messages are Turkish only for "tr-TR"
                // and English otherwise, the opposite default from Login.
                response.OctopusParams = new OctopusParams { Detail = new OctopusParamsDetail() };
                var repository = new Repository<OctopusParams>(connStr);
                var tmpparam = repository.GetById("", "", 1, true, null).ResultT;
                string tmperror;
                // A ParamID of 0 is treated as "no license row", and the method stops before any
                // deserialization.
                if (tmpparam.ParamID == 0)
                {
                    tmperror = request.lang == "tr-TR" ? "Herhangi bir lisans kaydı bulunamadı" : "No license record found";
                    response.AddError(tmperror);
                    return response;
                }
                tmpparam.Detail = new OctopusParamsDetail();
                using (var memoryStream = new MemoryStream(tmpparam.ParamData))
                {
                    var bf = new BinaryFormatter();
                    bf.AssemblyFormat = System.Runtime.Serialization.Formatters.FormatterAssemblyStyle.Simple;
                    bf.Binder = new PreMergeToMergedDeserializationBinder();
                    tmpparam.Detail = (OctopusParamsDetail)bf.Deserialize(memoryStream);
                }
                // Only a ManagerClient value of exactly "0" triggers the MAC comparison; any other
                // value, null included, skips it.
                if (request.ManagerClient == "0")
                {
                    if (tmpparam.Detail.MacAdress != Tools.GetMACAddress())
                    {
                        tmperror = request.lang == "tr-TR" ? "Geçersiz lisans bilgileri bulunuyor." : "Invalid license information available.";
                        response.AddError(tmperror);
                        return response;
                    }
                }                

                // Counts online users other than the requester. With UserCount 5, four others
                // online is allowed (the requester becomes the fifth), while five others online is
                // refused with two messages, the second naming the limit.
                var tmpUserCount = repository.GetByInt("select COUNT(*) from OCTOPOD_CLIENT_USERS WITH (NOLOCK)  where UserOnline =1 and UserID != " + request.UserId, true, null).ResultInt;
                if (tmpUserCount >= tmpparam.Detail.UserCount)
                {

                    tmperror = request.lang == "tr-TR" ? "Aktif kullanıcı sayısı doldu." : "The number of active users is full.";
                    var tmperror2 = request.lang == "tr-TR" ? "Aktif kullanıcı sayısı :" + tmpparam.Detail.UserCount : "Active users :" + tmpparam.Detail.UserCount;
                    response.AddError(tmperror);
                    response.AddError(tmperror2);

                    return response;
                }
                // Only after every check passes are the stop settings and limits copied into the
                // response. A null stop message is returned as an empty string.
                response.OctopusParams.SystemStop = tmpparam.SystemStop;
                response.OctopusParams.SystemStopStartDate = tmpparam.SystemStopStartDate;
                response.OctopusParams.SystemStopEndDate = tmpparam.SystemStopEndDate;
                response.OctopusParams.SystemStopMessage = tmpparam.SystemStopMessage ?? "";
                response.OctopusParams.Detail.CustomerID = tmpparam.Detail.CustomerID;
                response.OctopusParams.Detail.ProjectCount = tmpparam.Detail.ProjectCount;
                response.OctopusParams.Detail.FormCount = tmpparam.Detail.FormCount;
                response.OctopusParams.Detail.UserCount = tmpparam.Detail.UserCount;
                response.OctopusParams.Detail.TestDb = tmpparam.Detail.TestDb;
            }
            catch (Exception exc)
            {
                // The catch restores blank params with an empty Detail, so clients can read Detail
                // without a null check.
                response.OctopusParams = new OctopusParams { Detail = new OctopusParamsDetail() };
                response.AddError(exc);
                Tools.LogYaz(exc.Message, connStr, request.UserId);
            }
            return response;
        }
        /// <summary>
        /// Kullanıcı aktivite Geti.
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public UserResponse GetUserActivity(UserRequest request)
        {
            var response = new UserResponse();
            var connStr = Tools.GetConnectionString(request.Base, false);
            try
            {
                // Returns the Login and LogOff log rows of the user in request.Id, newest first.
                // The ORDER BY is placed at the end of the condition text, as in GetChatList.
                var repository = new Repository<OctopusServiceLogs>(connStr);
                response.ServicesLogs = repository.GetAll("",
                    "UserID = " + request.Id + " and Methods in ('UserService.LogOff','UserService.Login') order by CreateDate desc", "", "", null).ResultList;
            }
            catch (Exception exc)
            {
                response.AddError(exc);
                Tools.LogYaz(exc.Message, connStr, request.UserId);
            }
            return response;
        }
        /// <summary>
        /// Manager Web Service
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public UserResponse GetManagerUserService(UserRequest request)
        {
            var response = new UserResponse();
            var connStr = Tools.GetConnectionString(request.Base, false);
            try
            {
                // Returns the "ManagerService" app setting through the AuthTicket field, or an
                // empty string when the setting is missing.
                var tmpManagerService = System.Configuration.ConfigurationManager.AppSettings["ManagerService"] ?? "";
                response.AuthTicket = tmpManagerService;
            }
            catch (Exception exc)
            {
                response.AddError(exc);
                Tools.LogYaz(exc.Message, connStr, request.UserId);
            }
            return response;
        }
        /// <summary>
        /// Sistem durdur / başlat
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public UserResponse SystemStartStop(UserRequest request)
        {
            var response = new UserResponse();
            var connStr = Tools.GetConnectionString(request.Base, false);
            try
            {
                var repository = new Repository<OctopusParams>(connStr);
                // Type 0 stops the system and any other value starts it. The message comes from
                // Name, the start date from dbname and the end date from externalIP. An empty
                // string becomes a fixed placeholder date, while a null string makes
                // Convert.ToDateTime return DateTime.MinValue. Text that cannot be parsed throws
                // FormatException, which lands in the catch. Id receives the update result.
                var tmpparam = repository.GetById("", "", 1, true, null).ResultT;
                tmpparam.SystemStop = request.Type == 0;
                tmpparam.SystemStopMessage = request.Name;              
                tmpparam.SystemStopStartDate = Convert.ToDateTime(request.dbname=="" ? "01.01.1890" : request.dbname);
                tmpparam.SystemStopEndDate = Convert.ToDateTime(request.externalIP == "" ? "01.01.1890" : request.externalIP);
                response.Id = repository.Update(tmpparam, true).ResultInt;                
            }
            catch (Exception exc)
            {
                response.OctopusParams = new OctopusParams();
                response.AddError(exc);
                Tools.LogYaz(exc.Message, connStr, request.UserId);
            }
            return response;
        }
        /// <summary>
        /// Dinamik Sayfalar
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public UserResponse SaveView(UserRequest request)
        {
            var response = new UserResponse();
            var connStr = Tools.GetConnectionString(request.Base, false);
            // Upserts a view item identified by project, form, item name and action id. The
            // content text arrives in request.dbname and is stored as UTF-8 in ItemData, and the
            // lookup runs inside the transaction that was just opened.
            var repository = new Repository<OctopodViews>(connStr);
            try
            {
                SetContextUser(request, connStr);
                WriteLog(GetType().Name + "." + System.Reflection.MethodBase.GetCurrentMethod().Name, connStr, request.CustomerID, request.UserId);
                repository.dbprovider.ConTranOpen();
                var tmpview = new OctopodViews
                {
                    FormName = request.formname,
                    ProjectID = request.projectid,
                    ItemName = request.Name,
                    ActionID = request.usersid,
                    ItemData = System.Text.Encoding.UTF8.GetBytes(request.dbname)
                };
                // All four key values are bound as parameters, so quotes in names need no escaping
                // here, unlike DeleteView.
                var tmpparam = new Dictionary<string, object>
                {
                    {"@ProjectID",tmpview.ProjectID},
                    {"@FormName",tmpview.FormName},
                    {"@ItemName",tmpview.ItemName},
                    {"@ActionID",tmpview.ActionID},
                };
                var tmpresult = repository.GetById("", "ProjectID = @ProjectID and FormName = @FormName and ItemName = @ItemName and ActionID = @ActionID", 0, false, tmpparam).ResultT;
                if (tmpresult.ViewID == 0)
                {
                    tmpview.CreateDate = DateTime.Now;
                    tmpview.UpdateDate = DateTime.Now;
                    tmpview.CreateUser = request.UserId;
                    tmpview.UpdateUser = request.UserId;
                    var tmpresult2 = repository.Save(tmpview, false, true, "");
                    // Success here is judged by HasError rather than by a zero id; an error rolls
                    // back and returns the repository's error.
                    if (tmpresult2.HasError)
                    {
                        repository.dbprovider.ConTranRollBack();
                        response.AddError(tmpresult2.Error);
                        return response;
                    }
                }
                else
                {
                    tmpview.UpdateDate = DateTime.Now;
                    tmpview.UpdateUser = request.UserId;
                    // For an existing row, the view id and the original creation date and user are
                    // kept; only the content and the update stamps change.
                    tmpview.ViewID = tmpresult.ViewID;
                    tmpview.CreateDate = tmpresult.CreateDate;
                    tmpview.CreateUser = tmpresult.CreateUser;
                    tmpview.ActionID = tmpresult.ActionID;
                    var tmpresult3 = repository.Update(tmpview, false);
                    if (tmpresult3.HasError)
                    {
                        repository.dbprovider.ConTranRollBack();
                        response.AddError(tmpresult3.Error);
                        return response;
                    }
                }

                repository.dbprovider.ConTranCommit();
            }
            catch (Exception exc)
            {
                repository.dbprovider.ConTranRollBack();
                response.AddError(exc);
                Tools.LogYaz(exc.Message, connStr, request.UserId);
            }
            return response;
        }
        /// <summary>
        /// Sayfa Bilgisi
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public UserResponse GetViewID(UserRequest request)
        {
            var response = new UserResponse { Users = new OctopusClientUsers { UserLastEntrDate = DateTime.Now } };
            var connStr = Tools.GetConnectionString(request.Base, false);
            try
            {
                var repository = new Repository<OctopodViews>(connStr);
                var tmpparam = new Dictionary<string, object>
                {
                    {"@ProjectID",request.projectid},
                    {"@FormName",request.formname},
                    {"@ItemName",request.Name},
                    {"@ActionID",request.usersid},
                };
                // Finds the row using the same four-part key as SaveView and decodes ItemData back
                // to text. If ItemData is null, ItemDataStr is left untouched.
                var tmpviewres = repository.GetById("", "ProjectID = @ProjectID and FormName = @FormName and ItemName = @ItemName and ActionID = @ActionID", 0, true, tmpparam).ResultT;
                if (tmpviewres.ItemData != null) tmpviewres.ItemDataStr = System.Text.Encoding.UTF8.GetString(tmpviewres.ItemData);
                response.Views = tmpviewres;
            }
            catch (Exception exc)
            {
                response.AddError(exc);
                Tools.LogYaz(exc.Message, connStr, request.UserId);
            }
            return response;
        }

        /// <summary>
        /// Dinamik Sayfa sil
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public UserResponse DeleteView(UserRequest request)
        {
            var response = new UserResponse { Users = new OctopusClientUsers { UserLastEntrDate = DateTime.Now } };
            var connStr = Tools.GetConnectionString(request.Base, false);
            try
            {
                var repository = new Repository<OctopodViews>(connStr);
                // Deletes by the same four-part key as SaveView, written as literals with single
                // quotes doubled and null values treated as empty strings.
                response.Id = repository.Delete("Delete From OCTOPOD_VIEWS Where ProjectID = " + request.projectid + " and FormName = '" + (request.formname ?? "").Replace("'", "''") + "' and ItemName = '" + (request.Name ?? "").Replace("'", "''") + "' and ActionID = '" + (request.usersid ?? "").Replace("'", "''") + "'",
                    true).ResultInt;

            }
            catch (Exception exc)
            {
                response.AddError(exc);
                Tools.LogYaz(exc.Message, connStr, request.UserId);
            }
            return response;
        }

        /// <summary>
        /// Mesaj kaydı
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public UserResponse SaveChat(UserRequest request)
        {
            var response = new UserResponse();
            var connStr = Tools.GetConnectionString(request.Base, false);
            var repository = new Repository<OctopodChats>(connStr);
            try
            {
                SetContextUser(request, connStr);
                WriteLog(GetType().Name + "." + System.Reflection.MethodBase.GetCurrentMethod().Name, connStr, request.CustomerID, request.UserId);
                repository.dbprovider.ConTranOpen();
                // UserID records the caller as the author and FromUserID records request.Id as the
                // other party. GetChatList and GetChatState read the columns in this sense. Type
                // becomes the message type and documentid becomes the group.
                var chat = new OctopodChats
                {
                    UserID = request.UserId,
                    FromUserID = request.Id,
                    Message = request.Name,
                    CreateDate = DateTime.Now,
                    MessageType = request.Type,
                    MessageData = request.chatfilelist,
                    GroupID = request.documentid,

                };
                // A single insert; HasError rolls the transaction back and returns the
                // repository's error instead of committing.
                var tmpresult2 = repository.Save(chat, false, true, "");
                if (tmpresult2.HasError)
                {
                    repository.dbprovider.ConTranRollBack();
                    response.AddError(tmpresult2.Error);
                    return response;
                }
                repository.dbprovider.ConTranCommit();


            }
            catch (Exception exc)
            {
                repository.dbprovider.ConTranRollBack();
                response.AddError(exc);
                Tools.LogYaz(exc.Message, connStr, request.UserId);
            }
            return response;
        }
        /// <summary>
        /// Mesaj Okuma
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public UserResponse GetChatList(UserRequest request)
        {
            // Messages are marked read before they are fetched, so the returned rows already show
            // MessageState 1. Type 0 means a one-to-one chat between UserId and Id, and only
            // messages addressed to the caller are marked. Any other Type means a group chat whose
            // group id travels in Type (bound to @GroupID), and every message in that group is
            // marked.
            var response = new UserResponse { Users = new OctopusClientUsers { UserLastEntrDate = DateTime.Now }, OctopodChatList = new List<OctopodChatsList>() };
            var connStr = Tools.GetConnectionString(request.Base, false);
            try
            {
                var repository = new Repository<OctopodChatsList>(connStr);
                var repository2 = new Repository<OctopodChatsList>(connStr);
                var tmpparam = new Dictionary<string, object>
                {
                    {"@UserID",request.UserId},
                    {"@FromUserID",request.Id},
                    {"@GroupID",request.Type},
                };
                //request.Type 0 ise f2f =1 İse Grup.
                repository2.Update(request.Type == 0 ? "Update OCTOPOD_CHATS set MessageState = 1 where FromUserID = @UserID and UserID = @FromUserID" : "Update OCTOPOD_CHATS set MessageState = 1 where GroupID = @GroupID", true, tmpparam);
                // The one-to-one condition matches both directions of the conversation. Ordering
                // by CreateDate lists the oldest message first.
                var condition = request.Type > 0 ? "GroupID = @GroupID order by CreateDate" : "(UserID = @UserID and FromUserID = @FromUserID) or (FromUserID = @UserID and UserID = @FromUserID) order by CreateDate";
                var tmpresult = repository.GetAll("", condition, "", "", tmpparam).ResultList;
                response.OctopodChatList = tmpresult;
            }
            catch (Exception exc)
            {
                response.AddError(exc);
                Tools.LogYaz(exc.Message, connStr, request.UserId);
            }
            return response;
        }
        /// <summary>
        /// Mesaj ID bazlı
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public UserResponse GetChatID(UserRequest request)
        {
            var response = new UserResponse { Users = new OctopusClientUsers { UserLastEntrDate = DateTime.Now }, OctopodChatList = new List<OctopodChatsList>() };
            var connStr = Tools.GetConnectionString(request.Base, false);
            try
            {
                var repository = new Repository<OctopodChats>(connStr);
                var tmpparam = new Dictionary<string, object>
                {
                    {"@ChatID",request.Id},
                };
                // Loads one chat row by ChatID, taken from request.Id and bound as a parameter.
                response.OctopodChatItem = repository.GetById("", "ChatID = @ChatID", 0, true, tmpparam).ResultT;
            }
            catch (Exception exc)
            {
                response.AddError(exc);
                Tools.LogYaz(exc.Message, connStr, request.UserId);
            }
            return response;
        }
        /// <summary>
        /// Mesaj durumları
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public UserResponse GetChatState(UserRequest request)
        {
            var response = new UserResponse { Users = new OctopusClientUsers { UserLastEntrDate = DateTime.Now }, OctopodChatStates = new List<OctopodChatUserState>() };
            var connStr = Tools.GetConnectionString(request.Base, false);
            try
            {
                using (var repository = new Repository<OctopodChatUserState>(connStr))
                {
                    // Returns one row per other user and one per chat group. A user row holds the
                    // user id, online flag, chat state, the count of that user's unread messages
                    // to the caller, and GroupID 0. A group row holds the group id in both the id
                    // and GroupID columns, a false online flag, state 0, and the group's unread
                    // count. GroupID 0 is therefore what marks a user row.
                    var tmpresult = repository.GetAll("select u.UserID,u.UserOnline,u.UserChatState, (select COUNT(*) from OCTOPOD_CHATS WITH (NOLOCK) where FromUserID = " + request.UserId + " and MessageState = 0 and UserID = u.UserID) MessageCount , 0 as GroupID from OCTOPOD_CLIENT_USERS as u WITH (NOLOCK) where UserID != " + request.UserId + " union all select u.GroupID,cast('false' as bit),0, (select COUNT(*) from OCTOPOD_CHATS c WITH (NOLOCK) where c.GroupID =u.GroupID and MessageState = 0 ) MessageCount , u.GroupID  from OCTOPOD_CHAT_GROUPS as u WITH (NOLOCK)", "", "", "", null).ResultList;
                    response.OctopodChatStates = tmpresult;
                }
            }
            catch (Exception exc)
            {
                response.AddError(exc);
                Tools.LogYaz(exc.Message, connStr, request.UserId);
            }
            return response;
        }
        /// <summary>
        /// Mesaj Grup Kaydetme
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public UserResponse SaveChatGroup(UserRequest request)
        {
            var response = new UserResponse();
            var connStr = Tools.GetConnectionString(request.Base, false);
            var repository = new Repository<OctopodChatsGroups>(connStr);
            try
            {
                SetContextUser(request, connStr);
                WriteLog(GetType().Name + "." + System.Reflection.MethodBase.GetCurrentMethod().Name, connStr, request.CustomerID, request.UserId);
                repository.dbprovider.ConTranOpen();
                // Links a chat group to a record, renames an existing group, or creates a new
                // group, and returns the group id in Id.
                var existingGroup = new OctopodChatsGroups();
                //Kayıt geldiğinde şu kontrol yapılır
                //Eğer projenin gönderdiği forma bağlı mesajlaşma bu mesajlardan varsa Eski kayıtda devam edilir.
                if (request.projectid > 0 && request.Type > 0)
                {
                    var tmpparam = new Dictionary<string, object>
                {
                    {"@ProjectID",request.projectid},
                    {"@FormTypeID",request.Type},
                    {"@RecordID",request.Id},
                };
                    existingGroup = repository.GetById("", "ProjectID = @ProjectID and FormTypeID = @FormTypeID and RecordID = @RecordID", 0, false, tmpparam).ResultT;
                    if (existingGroup.GroupID > 0)
                    {
                        response.Id = existingGroup.GroupID;
                        request.documentid = existingGroup.GroupID;
                        repository.dbprovider.ConTranCommit();
                        return response;
                    }
                }
                // A positive documentid renames that group and replaces its member list, taken
                // from dbname. Otherwise a new group is inserted, linked to the project, form type
                // and record, and the id returned by Save becomes Id.
                if (request.documentid > 0)
                {
                    var tmpparam = new Dictionary<string, object>
                    {
                        {"@GroupName",request.Name},
                        {"@UsersID",request.dbname},
                        {"@GroupID",request.documentid},
                    };
                    var tmpresult = repository.Update("UPDATE OCTOPOD_CHAT_GROUPS set GroupName = @GroupName , UsersID = @UsersID where GroupID = @GroupID", false, tmpparam);
                    if (tmpresult.HasError)
                    {
                        repository.dbprovider.ConTranRollBack();
                        response.AddError(tmpresult.Error);
                        return response;
                    }
                    response.Id = request.documentid;
                }
                else
                {
                    var newGroup = new OctopodChatsGroups()
                    {
                        CreateDate = DateTime.Now,
                        CreateUserID = request.UserId,
                        GroupName = request.Name,
                        UsersID = request.dbname,
                        ProjectID = request.projectid,
                        FormTypeID = request.Type,
                        RecordID = request.Id,
                    };
                    var tmpresult = repository.Save(newGroup, false, true, "");
                    if (tmpresult.HasError)
                    {
                        repository.dbprovider.ConTranRollBack();
                        response.AddError(tmpresult.Error);
                        return response;
                    }
                    response.Id = tmpresult.ResultInt;
                }

                repository.dbprovider.ConTranCommit();


            }
            catch (Exception exc)
            {
                repository.dbprovider.ConTranRollBack();
                response.AddError(exc);
                Tools.LogYaz(exc.Message, connStr, request.UserId);
            }
            return response;
        }
        /// <summary>
        /// Mesaj grupları
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public UserResponse GetChatGroupList(UserRequest request)
        {
            var response = new UserResponse { Users = new OctopusClientUsers { UserLastEntrDate = DateTime.Now }, OctopodChatList = new List<OctopodChatsList>() };
            var connStr = Tools.GetConnectionString(request.Base, false);
            try
            {
                var repository = new Repository<OctopodChatsGroups>(connStr);
                // A positive Id returns the single group linked to that project, form type and
                // record in OctopodChatGroup; otherwise every group is returned in
                // OctopodChatGroupList.
                if (request.Id > 0)
                {
                    var tmpparam = new Dictionary<string, object>
                    {
                        {"@ProjectID",request.projectid},
                        {"@FormTypeID",request.Type},
                        {"@RecordID",request.Id},
                    };
                    response.OctopodChatGroup = repository.GetById("", "ProjectID = @ProjectID and FormTypeID = @FormTypeID and RecordID = @RecordID", 0, true, tmpparam).ResultT;
                }
                else
                {
                    response.OctopodChatGroupList = repository.GetAll().ResultList;
                }
            }
            catch (Exception exc)
            {
                response.AddError(exc);
                Tools.LogYaz(exc.Message, connStr, request.UserId);
            }
            return response;
        }
        /// <summary>
        /// Grup ID
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public UserResponse GetChatGroupID(UserRequest request)
        {
            var response = new UserResponse { Users = new OctopusClientUsers { UserLastEntrDate = DateTime.Now }, OctopodChatList = new List<OctopodChatsList>() };
            var connStr = Tools.GetConnectionString(request.Base, false);
            try
            {
                var repository = new Repository<OctopodChatsGroups>(connStr);

                var tmpparam = new Dictionary<string, object>
                    {
                        {"@GroupID",request.Id},
                    };
                // Loads one group by GroupID, taken from request.Id.
                response.OctopodChatGroup = repository.GetById("", "GroupID = @GroupID", 0, true, tmpparam).ResultT;
            }
            catch (Exception exc)
            {
                response.AddError(exc);
                Tools.LogYaz(exc.Message, connStr, request.UserId);
            }
            return response;
        }
        /// <summary>
        /// Mesaj Aktiflik
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public UserResponse ChangeChateState(UserRequest request)
        {
            var response = new UserResponse();
            var connStr = Tools.GetConnectionString(request.Base, false);
            var repository = new Repository<OctopodViews>(connStr);
            try
            {
                SetContextUser(request, connStr);
                WriteLog(GetType().Name + "." + System.Reflection.MethodBase.GetCurrentMethod().Name, connStr, request.CustomerID, request.UserId);
                // Sets the caller's UserChatState to the value in Type; GetChatState reads this
                // column back for every other user.
                var tmpparam = new Dictionary<string, object>
                {
                    {"@UserID",request.UserId},
                    {"@State",request.Type}
                };
                repository.Update("Update OCTOPOD_CLIENT_USERS set UserChatState = @State where UserID = @UserID", true, tmpparam);
            }
            catch (Exception exc)
            {
                response.AddError(exc);
                Tools.LogYaz(exc.Message, connStr, request.UserId);
            }
            return response;
        }
        /// <summary>
        /// Api kaydetme
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public UserResponse SaveWebApi(UserRequest request)
        {
            var response = new UserResponse();
            var connStr = Tools.GetConnectionString(request.Base, false);
            var repository = new Repository<OctopodWebApi>(connStr);
            try
            {
                SetContextUser(request, connStr);
                WriteLog(GetType().Name + "." + System.Reflection.MethodBase.GetCurrentMethod().Name, connStr, request.CustomerID, request.UserId);
                repository.dbprovider.ConTranOpen();
                int resultid = 0;
                // Upserts a web API record with the same transaction pattern as SaveUsers, keyed
                // on ApiID.
                if (request.WebApi.ApiID == 0)
                {
                    request.WebApi.CreateDate = DateTime.Now;
                    request.WebApi.UpdateDate = DateTime.Now;
                    resultid = repository.Save(request.WebApi, false, true, "").ResultInt;
                }
                else
                {
                    request.WebApi.UpdateDate = DateTime.Now;
                    resultid = repository.Update(request.WebApi, false).ResultInt;
                    if (resultid > 0) resultid = request.WebApi.ApiID;

                }
                if (resultid == 0)
                {
                    repository.dbprovider.ConTranRollBack();
                    response.AddError("Kayıt İşlemi Yapılırken Hata Oluştu.");
                    return response;
                }
                repository.dbprovider.ConTranCommit();
                response.Id = resultid;

            }
            catch (Exception exc)
            {
                repository.dbprovider.ConTranRollBack();
                response.AddError(exc);
                Tools.LogYaz(exc.Message, connStr, request.UserId);
            }

            return response;
        }
        /// <summary>
        /// Api listesi
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public UserResponse GetWebApi(UserRequest request)
        {
            var response = new UserResponse();
            var connStr = Tools.GetConnectionString(request.Base, false);
            try
            {
                SetContextUser(request, connStr);
                WriteLog(GetType().Name + "." + System.Reflection.MethodBase.GetCurrentMethod().Name, connStr, request.CustomerID, request.UserId);
                var repository = new Repository<OctopodWebApi>(connStr);
                // A CustomerID of zero or less returns every web API record; otherwise only that
                // customer's records are returned.
                var tmpsql = request.CustomerID <= 0 ? "" : " CustomerID = " + request.CustomerID;
                response.WebApis = repository.GetAll("", tmpsql, "", "", null).ResultList;
            }
            catch (Exception exc)
            {
                response.AddError(exc);
                Tools.LogYaz(exc.Message, connStr, request.UserId);
            }
            return response;
        }
        /// <summary>
        /// Api ID bazlı getir
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public UserResponse GetWebApiID(UserRequest request)
        {
            var response = new UserResponse();
            var connStr = Tools.GetConnectionString(request.Base, false);
            try
            {
                SetContextUser(request, connStr);
                WriteLog(GetType().Name + "." + System.Reflection.MethodBase.GetCurrentMethod().Name, connStr, request.CustomerID, request.UserId);
                var repository = new Repository<OctopodWebApi>(connStr);
                // Loads one web API record by ApiID, taken from request.Id.
                response.WebApi = repository.GetById("", "ApiID = " + request.Id, 0, true, null).ResultT;
            }
            catch (Exception exc)
            {
                response.AddError(exc);
                Tools.LogYaz(exc.Message, connStr, request.UserId);
            }
            return response;
        }
        /// <summary>
        /// Api Sil
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public UserResponse DeleteWebApi(UserRequest request)
        {
            var response = new UserResponse();
            var connStr = Tools.GetConnectionString(request.Base, false);
            try
            {
                SetContextUser(request, connStr);
                WriteLog(GetType().Name + "." + System.Reflection.MethodBase.GetCurrentMethod().Name, connStr, request.CustomerID, request.UserId);
                var repository = new Repository<OctopodWebApi>(connStr);
                // Deletes one web API record by ApiID and returns the repository's result in Id.
                var tmpsql = "Delete From OCTOPOD_WEB_API Where ApiID = " + request.Id;
                response.Id = repository.Delete(tmpsql, true).ResultInt;
            }
            catch (Exception exc)
            {
                response.AddError(exc);
                Tools.LogYaz(exc.Message, connStr, request.UserId);
            }
            return response;
        }
        /// <summary>
        /// Önceki sonraki kayıt
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public UserResponse PreviousNextWebApi(UserRequest request)
        {
            var response = new UserResponse();
            var connStr = Tools.GetConnectionString(request.Base, false);
            try
            {
                SetContextUser(request, connStr);
                WriteLog(GetType().Name + "." + System.Reflection.MethodBase.GetCurrentMethod().Name, connStr, request.CustomerID, request.UserId);
                var repository = new Repository<OctopodWebApi>(connStr);
                // Navigates over ApiID like the other PreviousNext methods, returning 0 when there
                // is no neighbour.
                var sql = "select isnull(MAX(ApiID),0) from OCTOPOD_WEB_API WITH (NOLOCK) where  ApiID < " + request.Id;
                if (request.Type == 1) sql = "select isnull(MIN(ApiID),0) from OCTOPOD_WEB_API WITH (NOLOCK) where  ApiID > " + request.Id;
                response.Id = repository.GetByInt(sql, true, null).ResultInt;
            }
            catch (Exception exc)
            {
                response.AddError(exc);
                Tools.LogYaz(exc.Message, connStr, request.UserId);
            }
            return response;
        }
        /// <summary>
        /// Test DB Al.
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public UserResponse CreateTestDatabase(UserRequest request)
        {
            var response = new UserResponse();
            var connStr = Tools.GetConnectionString(request.Base, false);
            var connectionDbName = Tools.GetConnectionDbName(request.Base);
            try
            {
                SetContextUser(request, connStr);
                WriteLog(GetType().Name + "." + System.Reflection.MethodBase.GetCurrentMethod().Name, connStr, request.CustomerID, request.UserId);
                // Copies the current database to "<name>_TEST" in three steps: back it up to a
                // file, read the logical file names from that backup, then restore it with its
                // files moved into the TEST folder. REPLACE lets the restore overwrite an existing
                // test copy.
                var testFolder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "TEST");
                if (!Directory.Exists(testFolder))
                    Directory.CreateDirectory(testFolder);

                // The yyyyMMddHHmmss stamp gives each backup a new file name, so backups build up
                // in the folder. These paths are built here, but BACKUP and RESTORE resolve them
                // inside the database server process.
                var tmpbackupfilename = testFolder + "\\" + connectionDbName + "_" + DateTime.Now.ToString("yyyyMMddHHmmss") + ".bak";
                var tmpmovedatapath = (testFolder + "\\" + connectionDbName + "_TEST.MDF");
                var tmpmovedatapathldf = (testFolder + "\\" + connectionDbName + "_TEST.LDF");

                var sqlconn = new System.Data.SqlClient.SqlConnection(connStr);
                // A CommandTimeout of 0 removes the time limit, because a backup or restore can
                // run far longer than the default.
                var backUpCmd = new System.Data.SqlClient.SqlCommand("BACKUP DATABASE [" + connectionDbName + "] TO DISK = N'" + tmpbackupfilename + "'", sqlconn) { CommandTimeout = 0 };
                sqlconn.Open();
                backUpCmd.ExecuteNonQuery();
                var dtlogicalname = new System.Data.DataTable();
                var sqllogicalname = new System.Data.SqlClient.SqlCommand(@"RESTORE FILELISTONLY FROM DISK = N'" + tmpbackupfilename + "'", sqlconn) { CommandTimeout = 0 };
                var sqladrp = new System.Data.SqlClient.SqlDataAdapter(sqllogicalname);
                sqladrp.Fill(dtlogicalname);

                // RESTORE FILELISTONLY returns one row per file, with the logical name in column
                // 0. The code takes the first row as the data file and the second as the log.
                var logicalFileName = dtlogicalname.Rows[0][0].ToString();
                var logicalLogName = dtlogicalname.Rows[1][0].ToString();
                var sqlQuery = @"RESTORE DATABASE [" + connectionDbName + "_TEST] FROM DISK = N'" + tmpbackupfilename + "' WITH RECOVERY, "
                               + "MOVE '" + logicalFileName + "' TO '" + tmpmovedatapath + "', "
                               + @"MOVE '" + logicalLogName + "' TO '" + tmpmovedatapathldf + "', REPLACE, stats =1";
                var restDbCmd = new System.Data.SqlClient.SqlCommand(sqlQuery, sqlconn) { CommandTimeout = 0 };
                restDbCmd.ExecuteNonQuery();
                sqlconn.Close();

            }
            catch (Exception exc)
            {
                response.AddError(exc);
                Tools.LogYaz(exc.Message, connStr, request.UserId);
            }
            return response;
        }

        /// <summary>
        /// The binder replaces one namespace prefix with this service's own prefix in both the type
        /// name and the assembly name before resolving them. This lets blobs that were serialized
        /// with types under the other prefix load as the matching types here.
        /// </summary>
        private sealed class PreMergeToMergedDeserializationBinder : System.Runtime.Serialization.SerializationBinder
        {
            public override Type BindToType(string assemblyName, string typeName)
            {
                // Replace rewrites every occurrence, not only a leading one. A generic name such
                // as a List of integration details carries its element's full type and assembly
                // name inside, so that inner part is rewritten too.
                typeName = typeName.Replace("Tellera.Octopus", "Tellera.Manager.Service");
                assemblyName = assemblyName.Replace("Tellera.Octopus", "Tellera.Manager.Service");
                // The names are joined into the "type, assembly" form that Type.GetType resolves.
                return Type.GetType(string.Format("{0}, {1}", typeName, assemblyName));
            }
        }
    }
}
