/*
 * Implements the manager-user service operations: login and logoff with a per-user ticket, user
 * create, update, read and delete, license figures for a customer, and a chat system with direct
 * messages and groups. Each method builds its own response object and repository, runs SQL against
 * the database, and on any exception adds the error to the response and writes the message to the
 * error log instead of throwing. Login takes its connection string from the request's Base value,
 * while every other method reads the "connection" application setting. Login stores a new GUID
 * ticket that GetUserIDTicket later resolves and LogOff clears. Writes that span a transaction
 * open it on the repository's provider and must end in either commit or rollback.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.ServiceModel.Activation;
using TELLERA.Repository.Classes;
using static TELLERA.Repository.Classes.DbProvider;
using Tellera.Manager.Service.Base;
using Tellera.Manager.Service.Contracts;
using Tellera.Manager.Service.Messages.Request;
using Tellera.Manager.Service.Messages.Response;
using Tellera.Manager.Service.Models.Designer;
using Tellera.Manager.Service.ModelService;
namespace Tellera.Manager.Service.Services
{
    /// <summary>
    /// Allowed means the WCF service runs with or without ASP.NET compatibility mode, so it works
    /// whichever way the host configures it.
    /// </summary>
    [AspNetCompatibilityRequirements(
          RequirementsMode = AspNetCompatibilityRequirementsMode.Allowed)]

    public class ManagerUserService : BaseService, IManagerUserService
    {
        /// <summary>
        /// Issues a new auth ticket and marks the user online, unless the user is already online
        /// and Type is 0, in which case it returns warning messages with no ticket. A caller that
        /// still wants to log in repeats the call with a nonzero Type to skip the check.
        /// </summary>
        public ManagerUserResponse Login(ManagerUserRequest request)
        {
            var response = new ManagerUserResponse();

            // Unlike the other methods, the connection is chosen per request from its Base value,
            // so the catch block logs to that same database.
            string conStr = Tools.GetConnectionString(request.Base);
            try
            {
                var _sqlOctopod = new Repository<OctopusManagerUsers>(conStr, ProviderType.SqlServer);

                // The ticket is created before the online check, but it is only stored and
                // returned on the path that completes the login.
                var AuthTicket = Guid.NewGuid().ToString();

                // The user row is loaded only to read its UserOnline flag for the check below.
                var UserModel = _sqlOctopod.GetById("", "UserID = " + request.UserId, 0, true).ResultT;

                string userOnlineMessage = "Kullanıcı şu anda sistemde görünüyor.";
                string loginAgainMessage = "Yinede giriş yapmak istiyormusunuz?";
                string lastLoginLabel = "Son Giriş Zamanı : ";

                // The messages default to Turkish, and only the exact culture string "en-US"
                // switches them to English; any other value, including null, keeps the defaults.
                if (request.lang == "en-US")
                {

                    userOnlineMessage = "The user looks at the moment the system.";
                    loginAgainMessage = "Do you want to log in again?";
                    lastLoginLabel = "Last Active : ";

                }

                // Type 0 is the normal login attempt. With any other Type, an online user is
                // logged in again and gets a fresh ticket, which replaces the old one.
                if (UserModel.UserOnline && request.Type == 0)
                {
                    response.AddResponseMessage(userOnlineMessage, RestResponseMessageType.UserOnline);
                    response.AddResponseMessage(loginAgainMessage, RestResponseMessageType.UserOnline);

                    // Reads the newest service-log row that WriteLog made for an earlier
                    // successful login by this user and customer. The method text it matches is
                    // the same "ClassName.MethodName" string built on the WriteLog line below, so
                    // renaming the class or method changes what this query finds.
                    var LastServicesLogs = new Repository<OctopusServiceLogs>(conStr, ProviderType.SqlServer).GetById("select top 1 * from OCTOPOD_SERVICES_LOGS WITH (NOLOCK) where UserID = " + request.UserId + " and CustomerID = " + request.CustomerID + " and Methods = 'ManagerUserService.Login' order by CreateDate desc", "").ResultT;

                    // The warning carries three messages in order: the online notice, the prompt
                    // to log in again, and the last-login time taken from that log row's
                    // CreateDate.
                    response.AddResponseMessage(lastLoginLabel + LastServicesLogs.CreateDate, RestResponseMessageType.UserOnline);

                    return response;

                }

                // The log entry is written before the ticket update, so it records the login
                // attempt even if the update then fails.
                WriteLog(GetType().Name + "." + MethodBase.GetCurrentMethod().Name, conStr, request.CustomerID, request.UserId);

                // Storing the ticket and setting UserOnline to 1 is what makes GetUserIDTicket
                // resolve this user and what triggers the online warning on the next Type 0 login.
                _sqlOctopod.Update("Update OCTOPOD_MANAGER_USERS set UserAuthTicket = '" + AuthTicket + "' , UserOnline = 1 where UserID = " + request.UserId, true);

                response.AuthTicket = AuthTicket;

            }
            catch (Exception e)
            {
                response.AddError(e);
                Tools.LogYaz(e.Message, conStr, request.UserId);
            }

            return response;
        }
        /// <summary>
        /// Undoes Login by blanking the stored ticket and clearing UserOnline for the given UserId.
        /// The log entry is written first, so the call is recorded even if the update throws.
        /// </summary>
        public ManagerUserResponse LogOff(ManagerUserRequest request)
        {
            var response = new ManagerUserResponse();

            var conStr = System.Configuration.ConfigurationManager.AppSettings["connection"];
            try
            {
                WriteLog(GetType().Name + "." + MethodBase.GetCurrentMethod().Name, conStr, request.CustomerID, request.UserId);

                var _sqlOctopod = new Repository<OctopusManagerUsers>(conStr, ProviderType.SqlServer);

                _sqlOctopod.Update("Update OCTOPOD_MANAGER_USERS set UserAuthTicket = '' , UserOnline = 0 where UserID = " + request.UserId, true);

            }
            catch (Exception e)
            {
                response.AddError(e);
                Tools.LogYaz(e.Message, conStr, request.UserId);
            }

            return response;

        }
        /// <summary>
        /// Inserts the user when UserID is 0 and updates it otherwise, inside one transaction, and
        /// returns the user's id in response.Id. The repository is created outside the try so the
        /// catch block can roll back on the same provider.
        /// </summary>
        public ManagerUserResponse SaveUsers(ManagerUserRequest request)
        {
            ManagerUserResponse response = new ManagerUserResponse();
            var conStr = System.Configuration.ConfigurationManager.AppSettings["connection"];

            var _sqlOctopod = new Repository<OctopusManagerUsers>(conStr, ProviderType.SqlServer);

            try
            {


                // SetContextUser is called before the transaction opens.
                SetContextUser(request, conStr);//Modified userları dolduruyor

                WriteLog(GetType().Name + "." + MethodBase.GetCurrentMethod().Name, conStr, request.CustomerID, request.UserId);

                _sqlOctopod.dbprovider.ConTranOpen();



                // Id stays 0 only when the save or update reports no result, and that value is
                // used below to decide between rollback and commit.
                int Id = 0;

                if (request.Users.UserID == 0)
                {
                    // A new user gets the same timestamp for CreateDate and UpdateDate. An update
                    // below sets only UpdateDate and leaves the stored CreateDate to whatever the
                    // request object carries.
                    request.Users.CreateDate = DateTime.Now;
                    request.Users.UpdateDate = DateTime.Now;

                    Id = _sqlOctopod.Save(request.Users, false).ResultInt;
                }
                else
                {
                    request.Users.UpdateDate = DateTime.Now;
                    Id = _sqlOctopod.Update(request.Users, false).ResultInt;

                    // Update's ResultInt is only checked for being positive and is then replaced
                    // by the user's own id, so callers get the id for both inserts and updates.
                    // For example, updating user 7 returns 7, not the update's result count.
                    if (Id > 0)
                        Id = request.Users.UserID;

                }

                // When Id is 0, the transaction is rolled back and a Turkish error message is
                // added, with no exception logged.
                if (Id == 0)
                {
                    _sqlOctopod.dbprovider.ConTranRollBack();
                    response.AddError("Kayıt İşlemi Yapılırken Hata Oluştu.");
                    return response;
                }
                response.Id = Id;

                _sqlOctopod.dbprovider.ConTranCommit();

            }
            catch (Exception e)
            {
                _sqlOctopod.dbprovider.ConTranRollBack();
                Tools.LogYaz(e.Message, conStr, request.UserId);
                response.AddError(e);

            }

            return response;
        }
        /// <summary>
        /// Returns every manager user, with no filter and no paging, in response.UserList.
        /// </summary>
        public ManagerUserResponse GetUsers(ManagerUserRequest request)
        {
            var response = new ManagerUserResponse();
            var conStr = System.Configuration.ConfigurationManager.AppSettings["connection"];
            try
            {

                SetContextUser(request, conStr);//Modified userları dolduruyor

                WriteLog(GetType().Name + "." + MethodBase.GetCurrentMethod().Name, conStr, request.CustomerID, request.UserId);

                var _sqlOctopod = new Repository<OctopusManagerUsers>(conStr, ProviderType.SqlServer);


                var model = _sqlOctopod.GetAll().ResultList;

                response.UserList = model;

            }
            catch (Exception e)
            {
                Tools.LogYaz(e.Message, conStr, request.UserId);
                response.AddError(e);
            }
            return response;
        }
        /// <summary>
        /// Looks up one user by Id, or by UserName when Id is not positive. With Type 1 it also
        /// deactivates the user it finds and emails them. On an empty user table it first creates a
        /// default administrator account.
        /// </summary>
        public ManagerUserResponse GetUserID(ManagerUserRequest request)
        {
            var response = new ManagerUserResponse();

            var conStr = System.Configuration.ConfigurationManager.AppSettings["connection"];

            try
            {
                var _sqlOctopod = new Repository<OctopusManagerUsers>(conStr, ProviderType.SqlServer);
                var model = new OctopusManagerUsers();

                var Users = _sqlOctopod.GetAll().ResultList;


                // Bootstrap case: when the user table has no rows, an administrator with every
                // create permission is saved for the request's CustomerID. This runs before the
                // lookup, so a first call on an empty table can find that account by its name.
                if (Users.Count == 0)
                {

                    OctopusManagerUsers newUser = new OctopusManagerUsers()
                    {
                        CreateDate = DateTime.Now,
                        UserAdmin = true,
                        UpdateDate = DateTime.Now,
                        UserName = "admin",
                        UserFullName = "admin",
                        UserCreateUser = true,
                        UserActive = true,
                        UserCreateCustomer = true,
                        UserCreateIntegration = true,
                        UserCreateLicense = true,
                        UserCreateProject = true,
                        UserCustomerID = request.CustomerID,
                        UserPassword = "admin",
                    };

                    _sqlOctopod.Save(newUser);

                }


                var _params = new Dictionary<string, object>();

                // Both lookups use SQL parameters instead of string concatenation, and the
                // parameter dictionary is reused for whichever branch runs.
                if (request.Id > 0)
                {
                    _params.Add("@UserID", request.Id);
                    model = _sqlOctopod.GetById("", "UserID = @UserID", 0, true, _params).ResultT;
                }
                else
                {
                    _params.Add("@UserName", request.UserName);
                    model = _sqlOctopod.GetById("", "UserName = @UserName", 0, true, _params).ResultT;
                }

                // Deactivation needs both a match (UserID above 0) and Type 1. For example, Id 0
                // with UserName "x" and Type 1 deactivates the user named "x" and sends the fixed
                // Turkish notice to that user's UserEmail.
                if (model.UserID > 0 && request.Type == 1)
                {
                    _params.Clear();

                    model.UserActive = false;
                    _sqlOctopod.Update(model, true);

                    MailService.MailGonderYeni("Octopod Hatalı Kullanıcı Girişi", "Kullanıcı bilgileriniz 3 veya daya fazla hatalı girildiği için hesabınız kapatılmıştır.</br>Lütfen sistem yöneticisi ile iletişime geçiniz." , model.UserEmail , "" , 1);
                }

                // The user is returned even after deactivation, and the returned object already
                // has UserActive set to false.
                response.Users = model;

            }
            catch (Exception e)
            {
                Tools.LogYaz(e.Message, conStr, request.UserId);
                response.AddError(e);
            }

            return response;
        }
        /// <summary>
        /// Resolves the user who owns a ticket issued by Login. A null ticket is sent as an empty
        /// string, which is the same value LogOff writes into the ticket column.
        /// </summary>
        public ManagerUserResponse GetUserIDTicket(ManagerUserRequest request)
        {
            var response = new ManagerUserResponse();

            var conStr = System.Configuration.ConfigurationManager.AppSettings["connection"];

            try
            {
                var _sqlOctopod = new Repository<OctopusManagerUsers>(conStr, ProviderType.SqlServer);
                var model = new OctopusManagerUsers();

                var _params = new Dictionary<string, object>()
                {
                    {"@UserAuthTicket" , request.AuthTicket ?? ""}
                };

                model = _sqlOctopod.GetById("", "UserAuthTicket = @UserAuthTicket", 0, true, _params).ResultT;

                response.Users = model;

            }
            catch (Exception e)
            {
                Tools.LogYaz(e.Message, conStr, request.UserId);
                response.AddError(e);
            }

            return response;
        }
        /// <summary>
        /// Deletes by the request's Id and returns the delete's ResultInt in response.Id.
        /// </summary>
        public ManagerUserResponse DeleteUsers(ManagerUserRequest request)
        {
            ManagerUserResponse response = new ManagerUserResponse();

            var conStr = System.Configuration.ConfigurationManager.AppSettings["connection"];

            try
            {
                var _sqlOctopod = new Repository<OctopusManagerUsers>(conStr, ProviderType.SqlServer);

                response.Id = _sqlOctopod.Delete("Delete From OCTOPOD_MANAGER_USERS Where UserID = " + request.Id, true).ResultInt;

            }
            catch (Exception e)
            {
                response.AddError(e);

                Tools.LogYaz(e.Message, conStr, request.UserId);

            }
            return response;
        }

        /// <summary>
        /// Finds the neighbouring user id for record navigation. Type 1 moves forward and any other
        /// Type moves back. For example, with ids 3, 5 and 9 and UserId 5, Type 0 gives 3 and Type
        /// 1 gives 9. Past either end, ISNULL turns the empty MAX or MIN into 0.
        /// </summary>
        public ManagerUserResponse PreviousNextUser(ManagerUserRequest request)
        {
            ManagerUserResponse response = new ManagerUserResponse();

            var conStr = System.Configuration.ConfigurationManager.AppSettings["connection"];

            try
            {
                var _sqlOctopod = new Repository<OctopusManagerUsers>(conStr, ProviderType.SqlServer);
                var _sqlQuery = "select isnull(MAX(UserID),0) from OCTOPOD_MANAGER_USERS WITH (NOLOCK) where UserID < " + request.UserId;

                if (request.Type == 1)
                    _sqlQuery = "select isnull(MIN(UserID),0) from OCTOPOD_MANAGER_USERS WITH (NOLOCK) where UserID > " + request.UserId;

                response.Id = _sqlOctopod.GetByInt(_sqlQuery).ResultInt;
            }
            catch (Exception e)
            {
                Tools.LogYaz(e.Message, conStr, request.UserId);
                response.AddError(e);
            }

            return response;
        }

        /// <summary>
        /// Returns, in response.Id, the days left on the customer's latest lease, using the row
        /// with the greatest BitisZamani. For example, an end date ten days ahead gives 10, and an
        /// end date in the past gives a negative number. No lease row gives 0, and so does any
        /// error, because the catch sets Id to 0.
        /// </summary>
        public ManagerUserResponse GetCustomerManagerLease(ManagerUserRequest request)
        {
            ManagerUserResponse response = new ManagerUserResponse();
            var conStr = System.Configuration.ConfigurationManager.AppSettings["connection"];

            try
            {
                SetContextUser(request, conStr);//Modified userları dolduruyor

                WriteLog(GetType().Name + "." + MethodBase.GetCurrentMethod().Name, conStr, request.CustomerID, request.UserId);

                var _sqlManager = new Repository<OctopusManagerUsers>(conStr, ProviderType.SqlServer);

                response.Id = _sqlManager.GetByInt("select isnull((select top 1 DATEDIFF(DAY,GETDATE(),BitisZamani)  from MANAGER_LEASE WITH (NOLOCK) where Firma = " + request.CustomerID + " Order By BitisZamani desc),0)").ResultInt;

            }
            catch (Exception e)
            {
                response.Id = 0;
                Tools.LogYaz(e.Message, conStr, request.UserId);
                response.AddError(e);
            }

            return response;

        }

        /// <summary>
        /// Adds up ProjeSayisi over all of the customer's license rows, so two licenses of 5 and 3
        /// give 8. No rows gives 0.
        /// </summary>
        public ManagerUserResponse GetCustomerProjectCount(ManagerUserRequest request)
        {
            ManagerUserResponse response = new ManagerUserResponse();
            var conStr = System.Configuration.ConfigurationManager.AppSettings["connection"];

            try
            {
                SetContextUser(request, conStr);//Modified userları dolduruyor

                WriteLog(GetType().Name + "." + MethodBase.GetCurrentMethod().Name, conStr, request.CustomerID, request.UserId);

                var _sqlManager = new Repository<OctopusManagerUsers>(conStr, ProviderType.SqlServer);

                response.Id = _sqlManager.GetByInt("select isnull(sum(ProjeSayisi),0) from MANAGER_LICENSES WITH (NOLOCK) where Firma = " + request.CustomerID).ResultInt;

            }
            catch (Exception e)
            {
                response.Id = 0;
                Tools.LogYaz(e.Message, conStr, request.UserId);
                response.AddError(e);
            }

            return response;

        }

        /// <summary>
        /// Takes TestDb from the customer's license row with the highest UserTableID.
        /// GetClientParams runs the same query and treats any value above 0 as true.
        /// </summary>
        public ManagerUserResponse GetCustomerTestDb(ManagerUserRequest request)
        {
            ManagerUserResponse response = new ManagerUserResponse();
            var conStr = System.Configuration.ConfigurationManager.AppSettings["connection"];

            try
            {
                SetContextUser(request, conStr);//Modified userları dolduruyor

                WriteLog(GetType().Name + "." + MethodBase.GetCurrentMethod().Name, conStr, request.CustomerID, request.UserId);

                var _sqlManager = new Repository<OctopusManagerUsers>(conStr, ProviderType.SqlServer);

                response.Id = _sqlManager.GetByInt("select top 1 TestDb from MANAGER_LICENSES WITH (NOLOCK) where Firma = " + request.CustomerID + " order by UserTableID desc").ResultInt;

            }
            catch (Exception e)
            {
                response.Id = 0;
                Tools.LogYaz(e.Message, conStr, request.UserId);
                response.AddError(e);
            }

            return response;

        }

        /// <summary>
        /// Unlike the user and project counts, the form count takes the maximum FormSayisi over the
        /// license rows rather than the sum. For example, rows of 10 and 20 give 20, not 30.
        /// </summary>
        public ManagerUserResponse GetCustomerFormCount(ManagerUserRequest request)
        {
            ManagerUserResponse response = new ManagerUserResponse();
            var conStr = System.Configuration.ConfigurationManager.AppSettings["connection"];

            try
            {
                SetContextUser(request, conStr);//Modified userları dolduruyor

                WriteLog(GetType().Name + "." + MethodBase.GetCurrentMethod().Name, conStr, request.CustomerID, request.UserId);

                var _sqlManager = new Repository<OctopusManagerUsers>(conStr, ProviderType.SqlServer);

                response.Id = _sqlManager.GetByInt("select isnull(max(FormSayisi),0) from MANAGER_LICENSES WITH (NOLOCK) where Firma = " + request.CustomerID).ResultInt;

            }
            catch (Exception e)
            {
                response.Id = 0;
                Tools.LogYaz(e.Message, conStr, request.UserId);
                response.AddError(e);
            }

            return response;

        }

        /// <summary>
        /// Adds up KullaniciSayisi over all of the customer's license rows. GetClientParams repeats
        /// this exact query for its UserCount.
        /// </summary>
        public ManagerUserResponse GetCustomerUserCount(ManagerUserRequest request)
        {
            ManagerUserResponse response = new ManagerUserResponse();
            var conStr = System.Configuration.ConfigurationManager.AppSettings["connection"];

            try
            {
                SetContextUser(request, conStr);//Modified userları dolduruyor

                WriteLog(GetType().Name + "." + MethodBase.GetCurrentMethod().Name, conStr, request.CustomerID, request.UserId);

                var _sqlManager = new Repository<OctopusManagerUsers>(conStr, ProviderType.SqlServer);

                response.Id = _sqlManager.GetByInt("select isnull(sum(KullaniciSayisi),0) from MANAGER_LICENSES WITH (NOLOCK) where Firma = " + request.CustomerID).ResultInt;

            }
            catch (Exception e)
            {
                response.Id = 0;
                Tools.LogYaz(e.Message, conStr, request.UserId);
                response.AddError(e);
            }

            return response;

        }

        /// <summary>
        /// Builds the client parameters: resolves the customer, then fills the same four license
        /// figures that the separate GetCustomer methods return. The Detail object is created
        /// before any lookup, so callers get an empty Detail with zero values when no customer is
        /// found.
        /// </summary>
        public ManagerUserResponse GetClientParams(ManagerUserRequest request)
        {
            ManagerUserResponse response = new ManagerUserResponse();
            var conStr = System.Configuration.ConfigurationManager.AppSettings["connection"];

            try
            {
                var _sqlManager = new Repository<OctopusManagerUsers>(conStr, ProviderType.SqlServer);

                response.OctopusParams = new OctopusParams()
                {
                    Detail = new OctopusParamsDetail(),
                };

                var _ipParams = new Dictionary<string, object>()
                {
                    {"@IpAdress" , request.IpAdress ?? ""}
                };

                // The customer is looked up by the caller's external IP only when ManagerClient is
                // exactly "0" and no positive CustomerID was sent. Otherwise the request's
                // CustomerID is used as is. For example, ManagerClient "0" with CustomerID 0 and
                // an unknown IP gives 0, and the block below is skipped.
                var _mc = request.ManagerClient == "0" && request.CustomerID <= 0 ? _sqlManager.GetByInt("select isnull((select CustomerID from OCTOPOD_CUSTOMERS WITH (NOLOCK) where CustomerExternalIP = @IpAdress),0) as CustomerID", true, _ipParams).ResultInt : request.CustomerID;

                if (_mc > 0)
                {
                    // The customer's name from Tools.GetCustomerID is stored in the MacAdress
                    // field.
                    response.OctopusParams.Detail.MacAdress = Tools.GetCustomerID(_mc, request.UserId).CustomerName;
                    response.OctopusParams.Detail.CustomerID = _mc;
                    response.OctopusParams.Detail.UserCount = _sqlManager.GetByInt("select isnull(sum(KullaniciSayisi),0) from MANAGER_LICENSES WITH (NOLOCK) where Firma = " + _mc).ResultInt;
                    response.OctopusParams.Detail.ProjectCount = _sqlManager.GetByInt("select isnull(sum(ProjeSayisi),0) from MANAGER_LICENSES WITH (NOLOCK) where Firma = " + _mc).ResultInt;
                    response.OctopusParams.Detail.FormCount = _sqlManager.GetByInt("select isnull(max(FormSayisi),0) from MANAGER_LICENSES WITH (NOLOCK) where Firma = " + _mc).ResultInt;
                    // Any TestDb value above 0 becomes true. A 0, or no license row, becomes
                    // false.
                    response.OctopusParams.Detail.TestDb = _sqlManager.GetByInt("select top 1 TestDb from MANAGER_LICENSES WITH (NOLOCK) where Firma =" + _mc + " order by UserTableID desc").ResultInt > 0 ? true : false;
                }
            }
            catch (Exception e)
            {
                Tools.LogYaz(e.Message, conStr, request.UserId);
                response.AddError(e);
            }

            return response;

        }

        /// <summary>
        /// Stores one chat message inside a transaction. UserID is the caller, FromUserID comes
        /// from the request's Id, and GroupID comes from documentid, so the message text and
        /// attachments arrive in the request's Name and chatfilelist fields.
        /// </summary>
        public ManagerUserResponse SaveChat(ManagerUserRequest request)
        {
            ManagerUserResponse response = new ManagerUserResponse();
            var conStr = System.Configuration.ConfigurationManager.AppSettings["connection"];
            // Created outside the try so the catch block can roll back the transaction it opened.
            var _sqlChat = new Repository<OctopodManagerChats>(conStr, ProviderType.SqlServer);

            try
            {
                SetContextUser(request, conStr);//Modified userları dolduruyor

                WriteLog(GetType().Name + "." + MethodBase.GetCurrentMethod().Name, conStr, request.CustomerID, request.UserId);

                _sqlChat.dbprovider.ConTranOpen();


                var chat = new OctopodManagerChats()
                {
                    UserID = request.UserId,
                    FromUserID = request.Id,
                    Message = request.Name,
                    CreateDate = DateTime.Now,
                    MessageType = request.Type,
                    MessageData = request.chatfilelist,
                    GroupID = request.documentid,
                };

                var result = _sqlChat.Save(chat, false);

                // A save that reports an error without throwing is rolled back here and its error
                // is copied into the response. Exceptions reach the catch block instead, which
                // also writes the error log.
                if (result.HasError)
                {
                    _sqlChat.dbprovider.ConTranRollBack();
                    response.AddError(result.Error);
                    return response;
                }

                _sqlChat.dbprovider.ConTranCommit();

            }
            catch (Exception e)
            {
                _sqlChat.dbprovider.ConTranRollBack();
                response.AddError(e);
                Tools.LogYaz(e.Message, conStr, request.UserId);
            }

            return response;
        }

        /// <summary>
        /// Marks a conversation as read and then returns its messages oldest first. Type 0 means a
        /// direct chat between the caller (UserId) and the other user (Id). A positive Type is
        /// taken as a group id.
        /// </summary>
        public ManagerUserResponse GetChatList(ManagerUserRequest request)
        {
            ManagerUserResponse response = new ManagerUserResponse()
            {
                OctopodManagerChatList = new List<OctopodManagerChatsList>()
            };
            var conStr = System.Configuration.ConfigurationManager.AppSettings["connection"];

            try
            {
                var _sqlChatList = new Repository<OctopodManagerChatsList>(conStr, ProviderType.SqlServer);
                var _sqlStateUpdate = new Repository<OctopodManagerChatsList>(conStr, ProviderType.SqlServer);

                var _params = new Dictionary<string, object>()
                {
                    {"@UserID" , request.UserId},
                    {"@FromUserID" , request.Id},
                    {"@GroupID" , request.Type},
                };

                // In a direct chat, only rows whose FromUserID is the caller and whose UserID is
                // the other user are set to state 1. Under SaveChat's field layout, these are the
                // messages the other user saved for the caller, so the caller's own sent messages
                // stay unread. This runs before the select, so the returned rows already carry the
                // updated state.
                _sqlStateUpdate.Update(request.Type == 0 ? "Update OCTOPOD_MANAGER_CHATS set MessageState = 1 where FromUserID = @UserID and UserID = @FromUserID" : "Update OCTOPOD_MANAGER_CHATS set MessageState = 1 where GroupID = @GroupID", true, _params);

                // The update chooses its branch on Type == 0, while the select chooses on Type >
                // 0. The direct-chat filter matches both directions, so the caller's sent and
                // received messages come back in one list ordered by CreateDate.
                var query = request.Type > 0 ? "GroupID = @GroupID order by CreateDate" : "(UserID = @UserID and FromUserID = @FromUserID) or (FromUserID = @UserID and UserID = @FromUserID) order by CreateDate";

                var model = _sqlChatList.GetAll("", query, "", "", _params).ResultList;

                response.OctopodManagerChatList = model;

            }
            catch (Exception e)
            {
                response.AddError(e);
                Tools.LogYaz(e.Message, conStr, request.UserId);
            }

            return response;
        }
        /// <summary>
        /// Loads a single chat message by ChatID, taken from the request's Id.
        /// </summary>
        public ManagerUserResponse GetChatID(ManagerUserRequest request)
        {
            ManagerUserResponse response = new ManagerUserResponse()
            {
                OctopodManagerChatList = new List<OctopodManagerChatsList>()
            };
            var conStr = System.Configuration.ConfigurationManager.AppSettings["connection"];

            try
            {
                var _sqlChat = new Repository<OctopodManagerChats>(conStr, ProviderType.SqlServer);

                var _params = new Dictionary<string, object>()
                {
                    {"@ChatID" , request.Id}
                };

                var model = _sqlChat.GetById("", "ChatID = @ChatID", 0, true, _params).ResultT;

                response.OctopodManagerChatItem = model;

            }
            catch (Exception e)
            {
                response.AddError(e);
                Tools.LogYaz(e.Message, conStr, request.UserId);
            }

            return response;
        }

        /// <summary>
        /// Returns one list that mixes users and groups. Each user other than the caller gets their
        /// online flag, chat state, name, GroupID 0 and the number of state-0 messages they saved
        /// for the caller. Each group gets its id in both the first column and GroupID, online
        /// false, chat state 0, an empty name and its count of state-0 messages. Callers tell
        /// groups from users by a GroupID above 0.
        /// </summary>
        public ManagerUserResponse GetChatState(ManagerUserRequest request)
        {
            var response = new ManagerUserResponse()
            {
                OctopodManagerChatStates = new List<OctopodChatUserState>()
            };
            var conStr = System.Configuration.ConfigurationManager.AppSettings["connection"];

            try
            {
                // This is the only method that wraps its repository in a using block, so the
                // repository is disposed when the query returns.
                using (var _sqlChatState = new Repository<OctopodChatUserState>(conStr, ProviderType.SqlServer))
                {
                    var model = _sqlChatState.GetAll("select u.UserID,u.UserOnline,u.UserChatState, (select COUNT(*) from OCTOPOD_MANAGER_CHATS WITH (NOLOCK) where FromUserID = " + request.UserId + " and MessageState = 0 and UserID = u.UserID) MessageCount , 0 as GroupID,u.UserFullName from OCTOPOD_MANAGER_USERS as u WITH (NOLOCK) where UserID != " + request.UserId + " union all select u.GroupID,cast('false' as bit),0, (select COUNT(*) from OCTOPOD_MANAGER_CHATS c WITH (NOLOCK) where c.GroupID =u.GroupID and MessageState = 0 ) MessageCount , u.GroupID,''  from OCTOPOD_MANAGER_CHAT_GROUPS as u WITH (NOLOCK)").ResultList;
                    response.OctopodManagerChatStates = model;
                }
            }
            catch (Exception e)
            {
                response.AddError(e);
                Tools.LogYaz(e.Message, conStr, request.UserId);
            }

            return response;
        }


        /// <summary>
        /// Creates or renames a chat group inside one transaction and returns its id. A group tied
        /// to a record (positive projectid and Type) is reused if one already exists. Otherwise a
        /// positive documentid updates that group, and the remaining case inserts a new group.
        /// </summary>
        public ManagerUserResponse SaveChatGroup(ManagerUserRequest request)
        {
            ManagerUserResponse response = new ManagerUserResponse();
            var conStr = System.Configuration.ConfigurationManager.AppSettings["connection"];
            var _sqlChat = new Repository<OctopodManagerChatsGroups>(conStr, ProviderType.SqlServer);

            try
            {
                SetContextUser(request, conStr);//Modified userları dolduruyor

                WriteLog(GetType().Name + "." + MethodBase.GetCurrentMethod().Name, conStr, request.CustomerID, request.UserId);

                _sqlChat.dbprovider.ConTranOpen();


                // Reuse check: a group already stored for the same project, form type (Type) and
                // record (Id) is returned as is, and the transaction is committed with nothing
                // written. For example, projectid 4, Type 2 and Id 10 return that group's existing
                // id even if Name or dbname changed.
                if (request.projectid > 0 && request.Type > 0)
                {

                    var _params = new Dictionary<string, object>()
                    {
                        {"@ProjectID" , request.projectid} , {"@FormTypeID" , request.Type} , {"@RecordID" , request.Id},
                    };

                    var existingGroup = _sqlChat.GetById("", "ProjectID = @ProjectID and FormTypeID = @FormTypeID and RecordID = @RecordID", 0, false, _params).ResultT;

                    if (existingGroup.GroupID > 0)
                    {
                        response.Id = existingGroup.GroupID;
                        _sqlChat.dbprovider.ConTranCommit();
                        return response;
                    }

                }


                // When documentid names an existing group, only its name and the UsersID list
                // (taken from the request's dbname) change, and response.Id echoes documentid
                // without checking that a row was updated.
                if (request.documentid > 0)
                {
                    var _mparams = new Dictionary<string, object>()
                    {
                        {"@GroupName" , request.Name} , {"@UsersID" , request.dbname} ,{"@GroupID" , request.documentid},
                    };

                    var result = _sqlChat.Update("UPDATE OCTOPOD_MANAGER_CHAT_GROUPS set GroupName = @GroupName , UsersID = @UsersID where GroupID = @GroupID", false, _mparams);

                    if (result.HasError)
                    {
                        _sqlChat.dbprovider.ConTranRollBack();
                        response.AddError(result.Error);
                        return response;
                    }

                    response.Id = request.documentid;
                }
                else
                {

                    // A new group records its creator, its member list from dbname, and the
                    // project, form and record it belongs to. All three can be 0 for a group that
                    // belongs to no record.
                    var newGroup = new OctopodManagerChatsGroups()
                    {
                        CreateDate = DateTime.Now,
                        CreateUserID = request.UserId,
                        GroupName = request.Name,
                        UsersID = request.dbname,
                        ProjectID = request.projectid,
                        FormTypeID = request.Type,
                        RecordID = request.Id,
                    };

                    var result = _sqlChat.Save(newGroup, false);

                    if (result.HasError)
                    {
                        _sqlChat.dbprovider.ConTranRollBack();
                        response.AddError(result.Error);
                        return response;
                    }

                    // The save's ResultInt is returned as the new group's id.
                    response.Id = result.ResultInt;
                }

                _sqlChat.dbprovider.ConTranCommit();
            }
            catch (Exception e)
            {
                _sqlChat.dbprovider.ConTranRollBack();
                response.AddError(e);
                Tools.LogYaz(e.Message, conStr, request.UserId);
            }

            return response;
        }

        /// <summary>
        /// Returns the single group tied to a record when Id is positive, matched on projectid,
        /// Type and Id. Otherwise it returns every group. Only one of OctopodManagerChatGroup and
        /// OctopodManagerChatGroupList is set. The chat list initialised in the response is left
        /// empty.
        /// </summary>
        public ManagerUserResponse GetChatGroupList(ManagerUserRequest request)
        {
            ManagerUserResponse response = new ManagerUserResponse()
            {
                OctopodManagerChatList = new List<OctopodManagerChatsList>()
            };
            var conStr = System.Configuration.ConfigurationManager.AppSettings["connection"];

            try
            {
                var _sqlChatGroups = new Repository<OctopodManagerChatsGroups>(conStr, ProviderType.SqlServer);


                if (request.Id > 0)
                {
                    var _params = new Dictionary<string, object>()
                    {
                        {"@ProjectID" , request.projectid} , {"@FormTypeID" , request.Type} , {"@RecordID" , request.Id}
                    };
                    response.OctopodManagerChatGroup = _sqlChatGroups.GetById("", "ProjectID = @ProjectID and FormTypeID = @FormTypeID and RecordID = @RecordID", 0, true, _params).ResultT;
                }

                else
                {
                    response.OctopodManagerChatGroupList = _sqlChatGroups.GetAll().ResultList;
                }
            }
            catch (Exception e)
            {
                response.AddError(e);
                Tools.LogYaz(e.Message, conStr, request.UserId);
            }

            return response;
        }

        /// <summary>
        /// Loads a single chat group by GroupID, taken from the request's Id.
        /// </summary>
        public ManagerUserResponse GetChatGroupID(ManagerUserRequest request)
        {
            ManagerUserResponse response = new ManagerUserResponse()
            {
                OctopodManagerChatList = new List<OctopodManagerChatsList>()
            };
            var conStr = System.Configuration.ConfigurationManager.AppSettings["connection"];

            try
            {
                var _sqlChatGroups = new Repository<OctopodManagerChatsGroups>(conStr, ProviderType.SqlServer);

                var _params = new Dictionary<string, object>()
                {
                    {"@GroupID" , request.Id}
                };

                var model = _sqlChatGroups.GetById("", "GroupID = @GroupID", 0, true, _params).ResultT;

                response.OctopodManagerChatGroup = model;

            }
            catch (Exception e)
            {
                response.AddError(e);
                Tools.LogYaz(e.Message, conStr, request.UserId);
            }

            return response;
        }

        /// <summary>
        /// Sets the caller's UserChatState to the request's Type with a parameterised update on the
        /// users table. GetChatState then reports that value to the other users.
        /// </summary>
        public ManagerUserResponse ChangeChateState(ManagerUserRequest request)
        {
            var response = new ManagerUserResponse();
            var conStr = System.Configuration.ConfigurationManager.AppSettings["connection"];
            var _sqlViews = new Repository<OctopodViews>(conStr, ProviderType.SqlServer);

            try
            {
                SetContextUser(request, conStr);//Modified userları dolduruyor

                WriteLog(GetType().Name + "." + MethodBase.GetCurrentMethod().Name, conStr, request.CustomerID, request.UserId);

                var _params = new Dictionary<string, object>()
                {
                    { "@UserID", request.UserId },{ "@State", request.Type }
                };

                _sqlViews.Update("Update OCTOPOD_MANAGER_USERS set UserChatState = @State where UserID = @UserID", true, _params);
            }
            catch (Exception e)
            {
                response.AddError(e);
                Tools.LogYaz(e.Message, conStr, request.UserId);
            }

            return response;
        }

    }

}
