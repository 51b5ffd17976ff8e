/*
 * Manages customer and assistant records through a repository over SQL Server. Each public method
 * calls WriteLog with its class and method name, catches any exception into the response and
 * passes the message to Tools.LogYaz. Saving a customer serializes its authority set with
 * BinaryFormatter into a byte column inside a transaction. For customers with their own database,
 * it also creates that database and a db_owner SQL login and user when they are missing. Reading
 * customers reverses the serialization through a binder that maps Tellera.Octopus type names onto
 * this assembly, and the other methods fetch, delete or step to the previous or next record by id.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters;
using System.Runtime.Serialization.Formatters.Binary;
using System.ServiceModel.Activation;
using TELLERA.Repository.DbMapping;
using Tellera.Manager.Service.Base;
using Tellera.Manager.Service.Contracts;
using Tellera.Manager.Service.Messages.Request;
using Tellera.Manager.Service.Messages.Response;
using Tellera.Manager.Service.Models.Designer;
using Tellera.Manager.Service.ModelService;
using TELLERA.Repository.Classes;
using System.Configuration;

namespace Tellera.Manager.Service.Services
{
    /// <summary>
    /// Müşteri İle İlgili Çalışabcak Serviceler
    /// </summary>
    [AspNetCompatibilityRequirements(RequirementsMode = AspNetCompatibilityRequirementsMode.Allowed)]
    public class CustomerService : BaseService, ICustomerService
    {
        /// <summary>
        /// Lets stored authority blobs that record type names under Tellera.Octopus deserialize
        /// into the matching types here.
        /// </summary>
        private sealed class PreMergeToMergedDeserializationBinder : SerializationBinder
        {
            public override Type BindToType(string assemblyName, string typeName)
            {
                // Both names are rewritten, so a blob naming Tellera.Octopus.X in assembly
                // Tellera.Octopus resolves to Tellera.Manager.Service.X in
                // Tellera.Manager.Service; names without that text pass through unchanged.
                typeName = typeName.Replace("Tellera.Octopus", "Tellera.Manager.Service");
                assemblyName = assemblyName.Replace("Tellera.Octopus", "Tellera.Manager.Service");
                return Type.GetType(String.Format("{0}, {1}", typeName, assemblyName));
            }
        }

        #region MİKRO ADMİN MÜŞTERİ TANIMLAMALARI İÇİN KULLANILANLAR *************************************

        /// <summary>
        /// Returns the saved customer's id in response.Id; if the save or update affects nothing,
        /// the transaction is rolled back and the response comes back with no id and no error.
        /// </summary>
        public CustomerResponse SaveCustomers(CustomerRequest request)
        {
            var response = new CustomerResponse();
            // Admin methods pick their connection from request.Base, while GetCustomers and
            // GetCustomerID use the configured connection setting.
            var connstr = Tools.GetConnectionString(request.Base);
            var mOctopusCustomers = new Repository<OctopusCustomers>(connstr);
            try
            {
                SetContextUser(request, connstr);
                WriteLog(GetType().Name + "." + MethodInfo.GetCurrentMethod().Name, connstr, request.CustomerID, request.UserId);
                var item = request.Customer;
                // The transaction is committed only at the end, after the database and login
                // steps, and any exception on the way rolls it back through the same provider.
                mOctopusCustomers.dbprovider.ConTranOpen();
                //Kullanıcı yetkilerini dataye set etsn.
                var intResult = 0;
                // The authority set is stored as BinaryFormatter bytes with simple assembly names,
                // the form GetCustomers reads back through its binder.
                var bf = new BinaryFormatter { AssemblyFormat = FormatterAssemblyStyle.Simple };
                byte[] data;
                using (var ms = new MemoryStream())
                {
                    bf.Serialize(ms, item.CustomerAuthoritySet);
                    data = ms.ToArray();
                }
                item.CustomerAuthority = data;
                // CustomerID 0 means a new customer, and Save's result is taken as the new id; for
                // an update, the affected row count is replaced by the existing id, so intResult
                // is an id in both branches and 0 means failure.
                if (item.CustomerID == 0)
                    intResult = mOctopusCustomers.Save(item, false).ResultInt;
                else
                {
                    intResult = mOctopusCustomers.Update(item, false).ResultInt;
                    if (intResult > 0)
                        intResult = item.CustomerID;
                }
                if (intResult == 0)
                {
                    mOctopusCustomers.dbprovider.ConTranRollBack();
                    return response;
                }

                response.Id = intResult;



                // Connect type 0 with a URL is the own-database case that CustomerApi also checks,
                // and the name is built the same way, TELLERA_OCTOPOD_ plus the URL.
                if (item.CustomerConnectType == 0)
                {
                    if (!string.IsNullOrEmpty(item.CustomerConnectUrl))
                    {
                        var cdbname = "TELLERA_OCTOPOD_" + item.CustomerConnectUrl;

                        // The database, with tables built from the Designer model types, is
                        // created only when DbControl returns false, so saving again leaves an
                        // existing database alone.
                        if (!DbTools.DbControl(cdbname,connstr))
                        {
                            //Database yokşa oluştur ve table ları yarat
                            DbTools.ControlAndCreateDb(cdbname,
                                Tools.GetAsmlist(), "Tellera.Manager.Service.Models.Designer",
                                connstr);
                        }

                        if (!string.IsNullOrEmpty(item.CustomerSqlUserName))
                        {
                            // Identifiers are bracket-quoted with any ] doubled, so a name a]b
                            // becomes [a]]b]; string literals double single quotes instead, so a'b
                            // becomes a''b.
                            var qdbname = "[" + cdbname.Replace("]", "]]") + "]";
                            // The login and user are created only when no principal of that name
                            // exists in the customer database; the name is compared through a
                            // bound parameter.
                            var count = mOctopusCustomers.GetByInt("SELECT COUNT(*) FROM " + qdbname + ".sys.database_principals WHERE name = @name", false,
                                new Dictionary<string, object> { { "@name", item.CustomerSqlUserName } }).ResultInt;

                            if (count == 0)
                            {
                                var sqlUser = "[" + item.CustomerSqlUserName.Replace("]", "]]") + "]";
                                var sqlUserLiteral = item.CustomerSqlUserName.Replace("'", "''");
                                // The batch creates the server login with the customer's password
                                // and no expiration or policy check, switches to the customer
                                // database, creates a user for the login and adds it to db_owner;
                                // a null password becomes an empty one.
                                var query = "CREATE LOGIN " + sqlUser + "  WITH PASSWORD = '" +
                                            (item.CustomerSqlUserPsw ?? "").Replace("'", "''") +
                                            "' ,CHECK_EXPIRATION=OFF, CHECK_POLICY=OFF; USE " + qdbname + " ; CREATE USER " +
                                            sqlUser + " FOR LOGIN " +
                                            sqlUser + "; EXEC sp_addrolemember N'db_owner', N'" +
                                            sqlUserLiteral + "'";

                                // The statement runs through a separate repository built on the
                                // same connection string.
                                var curepo = new Repository<OctopusCustomers>(connstr);
                                curepo.Save(query, true);
                            }
                        }
                    }
                }

                mOctopusCustomers.dbprovider.ConTranCommit();
            }
            catch (Exception ex)
            {
                mOctopusCustomers.dbprovider.ConTranRollBack();
                response.AddError(ex);
                Tools.LogYaz(ex.Message, connstr, request.UserId);
            }

            return response;
        }

        /// <summary>
        /// Reads every customer from the configured connection rather than request.Base, and
        /// rebuilds each authority set from its stored bytes; an empty byte array leaves the new
        /// empty OctopusCustomerAuthority in place.
        /// </summary>
        public CustomerResponse GetCustomers(CustomerRequest request)
        {
            var response = new CustomerResponse();
            var connstr = ConfigurationManager.AppSettings["connection"];
            try
            {
                SetContextUser(request, connstr);
                WriteLog(GetType().Name + "." + MethodInfo.GetCurrentMethod().Name, connstr, request.CustomerID, request.UserId);
                var mOctopusCustomers = new Repository<OctopusCustomers>(connstr);
                var list = mOctopusCustomers.GetAll().ResultList;
                foreach (var item in list)
                {
                    item.CustomerAuthoritySet = new OctopusCustomerAuthority();

                    if (item.CustomerAuthority.Length > 0)
                    {
                        using (var stream = new MemoryStream(item.CustomerAuthority))
                        {
                            // The binder is needed here so that type names recorded under
                            // Tellera.Octopus still resolve when the bytes are read.
                            var bf = new BinaryFormatter
                            {
                                AssemblyFormat = FormatterAssemblyStyle.Simple,
                                Binder = new PreMergeToMergedDeserializationBinder()
                            };
                            item.CustomerAuthoritySet = (OctopusCustomerAuthority)bf.Deserialize(stream);
                        }
                    }

                }

                response.CustomerList = list.ToList();
            }
            catch (Exception ex)
            {
                response.AddError(ex);
                Tools.LogYaz(ex.Message, connstr, request.UserId);
            }
            return response;
        }

        /// <summary>
        /// Delegates to Tools.GetCustomerID with the request's customer and user ids, the same
        /// helper CustomerApi calls with user 0; unlike the other customer methods, it does not set
        /// the context user.
        /// </summary>
        public CustomerResponse GetCustomerID(CustomerRequest request)
        {
            var response = new CustomerResponse();
            var connstr = ConfigurationManager.AppSettings["connection"];
            try
            {
                WriteLog(GetType().Name + "." + MethodInfo.GetCurrentMethod().Name, connstr, request.CustomerID, request.UserId);
                response.Customers = Tools.GetCustomerID(request.CustomerID, request.UserId);

               
            }
            catch (Exception ex)
            {
                response.AddError(ex);
                Tools.LogYaz(ex.Message, connstr, request.UserId);
            }

            return response;
        }

        /// <summary>
        /// Deletes the customer whose id is request.Id and puts the affected row count in
        /// response.Item, so 0 means no row matched.
        /// </summary>
        public CustomerResponse DeleteCustomers(CustomerRequest request)
        {
            var response = new CustomerResponse();
            var connstr = Tools.GetConnectionString(request.Base);
            try
            {
                SetContextUser(request, connstr);
                WriteLog(GetType().Name + "." + MethodInfo.GetCurrentMethod().Name, connstr, request.CustomerID, request.UserId);
                var mOctopusCustomers = new Repository<OctopusCustomers>(connstr);
                response.Item = mOctopusCustomers.Delete("Delete From OCTOPOD_CUSTOMERS Where CustomerID = " + request.Id, true).ResultInt;
            }
            catch (Exception ex)
            {
                response.AddError(ex);
                Tools.LogYaz(ex.Message, connstr, request.UserId);
            }

            return response;
        }

        /// <summary>
        /// Type 1 steps to the next customer, the smallest id above request.Id, and any other type
        /// steps to the previous one, the largest id below it. With ids 3, 5 and 9 and Id 5,
        /// previous gives 3 and next gives 9; from 9, next gives 0 because isnull turns the empty
        /// MIN into 0.
        /// </summary>
        public CustomerResponse PreviousNextCustomer(CustomerRequest request)
        {
            var response = new CustomerResponse();
            var connstr = Tools.GetConnectionString(request.Base);
            try
            {
                SetContextUser(request, connstr);
                WriteLog(GetType().Name + "." + MethodInfo.GetCurrentMethod().Name, connstr, request.CustomerID, request.UserId);
                var mOctopusCustomers = new Repository<OctopusCustomers>(connstr);
                var sqlquery = @"select isnull(MAX(CustomerID),0) from OCTOPOD_CUSTOMERS WITH (NOLOCK) where CustomerID < " + request.Id;
                if (request.Type == 1)
                    sqlquery = @"select isnull(MIN(CustomerID),0) from OCTOPOD_CUSTOMERS WITH (NOLOCK) where CustomerID > " + request.Id;
                response.Item = mOctopusCustomers.GetByInt(sqlquery, true).ResultInt;
            }
            catch (Exception ex)
            {
                response.AddError(ex);
                Tools.LogYaz(ex.Message, connstr, request.UserId);
            }
            return response;
        }

        #endregion MİKRO ADMİN MÜŞTERİ TANIMLAMALARI İÇİN KULLANILANLAR ********************************************


        #region ADMİN DANIŞMAN TANIMLAMALARI İÇİN KULLANILANLAR *************************************

        /// <summary>
        /// Same save-or-update pattern as SaveCustomers, without serialized fields or database
        /// setup: the new id, or on update the existing AssistantID, goes to response.Id, and 0
        /// affected rows rolls back with no error.
        /// </summary>
        public CustomerResponse SaveAssistant(CustomerRequest request)
        {
            var response = new CustomerResponse();
            var connstr = Tools.GetConnectionString(request.Base);
            var massistant = new Repository<OctopodAssistant>(connstr);
            try
            {
                SetContextUser(request, connstr);
                WriteLog(GetType().Name + "." + MethodInfo.GetCurrentMethod().Name, connstr, request.CustomerID, request.UserId);
                var item = request.Assistant;
                massistant.dbprovider.ConTranOpen();
                var intResult = 0;
                if (item.AssistantID == 0)
                    intResult = massistant.Save(item, false).ResultInt;
                else
                {
                    intResult = massistant.Update(item, false).ResultInt;
                    if (intResult > 0)
                        intResult = item.AssistantID;
                }
                if (intResult == 0)
                {
                    massistant.dbprovider.ConTranRollBack();
                    return response;
                }
                response.Id = intResult;
                massistant.dbprovider.ConTranCommit();
            }
            catch (Exception ex)
            {
                massistant.dbprovider.ConTranRollBack();
                response.AddError(ex);
                Tools.LogYaz(ex.Message, connstr, request.UserId);
            }
            return response;
        }

        /// <summary>
        /// Returns every assistant for the connection chosen by request.Base.
        /// </summary>
        public CustomerResponse GetAssistants(CustomerRequest request)
        {
            var response = new CustomerResponse();
            var connstr = Tools.GetConnectionString(request.Base);
            try
            {
                SetContextUser(request, connstr);
                WriteLog(GetType().Name + "." + MethodInfo.GetCurrentMethod().Name, connstr, request.CustomerID, request.UserId);
                var massistant = new Repository<OctopodAssistant>(connstr);
                var list = massistant.GetAll().ResultList;
                response.AssistantsList = list.ToList();
            }
            catch (Exception ex)
            {
                response.AddError(ex);
                Tools.LogYaz(ex.Message, connstr, request.UserId);
            }
            return response;
        }

        /// <summary>
        /// The value matched against AssistantID comes from request.CustomerID, not request.Id, and
        /// no context user is set before the lookup.
        /// </summary>
        public CustomerResponse GetAssistantID(CustomerRequest request)
        {
            var response = new CustomerResponse();
            var connstr = Tools.GetConnectionString(request.Base);
            try
            {
                WriteLog(GetType().Name + "." + MethodInfo.GetCurrentMethod().Name, connstr, request.CustomerID, request.UserId);
                var massistant = new Repository<OctopodAssistant>(connstr);
                response.Assistant = massistant.GetById("", "AssistantID = " + request.CustomerID, 0).ResultT;
            }
            catch (Exception ex)
            {
                response.AddError(ex);
                Tools.LogYaz(ex.Message, connstr, request.UserId);
            }
            return response;
        }

        /// <summary>
        /// Unlike DeleteCustomers, this puts the affected row count in response.Id rather than
        /// response.Item.
        /// </summary>
        public CustomerResponse DeleteAssistant(CustomerRequest request)
        {
            var response = new CustomerResponse();
            var connstr = Tools.GetConnectionString(request.Base);
            try
            {
                SetContextUser(request, connstr);
                WriteLog(GetType().Name + "." + MethodInfo.GetCurrentMethod().Name, connstr, request.CustomerID, request.UserId);
                var massistant = new Repository<OctopodAssistant>(connstr);
                response.Id = massistant.Delete("Delete From OCTOPOD_ASSISTANT Where AssistantID = " + request.Id, true).ResultInt;
            }
            catch (Exception ex)
            {
                response.AddError(ex);
                Tools.LogYaz(ex.Message, connstr, request.UserId);
            }

            return response;
        }

        /// <summary>
        /// Steps between assistant ids the same way PreviousNextCustomer steps between customer
        /// ids, returning 0 when there is no neighbour in that direction.
        /// </summary>
        public CustomerResponse PreviousNextAssistant(CustomerRequest request)
        {
            var response = new CustomerResponse();
            var connstr = Tools.GetConnectionString(request.Base);
            try
            {
                SetContextUser(request, connstr);
                WriteLog(GetType().Name + "." + MethodInfo.GetCurrentMethod().Name, connstr, request.CustomerID, request.UserId);
                var massistant = new Repository<OctopodAssistant>(connstr);
                var sqlquery = @"select isnull(MAX(AssistantID),0) from OCTOPOD_ASSISTANT WITH (NOLOCK) where AssistantID < " + request.Id;
                if (request.Type == 1)
                    sqlquery = @"select isnull(MIN(AssistantID),0) from OCTOPOD_ASSISTANT WITH (NOLOCK) where AssistantID > " + request.Id;
                response.Item = massistant.GetByInt(sqlquery, true).ResultInt;
            }
            catch (Exception ex)
            {
                response.AddError(ex);
                Tools.LogYaz(ex.Message, connstr, request.UserId);
            }
            return response;
        }

        #endregion ADMİN DANIŞMAN TANIMLAMALARI İÇİN KULLANILANLAR ********************************************
    }
}
