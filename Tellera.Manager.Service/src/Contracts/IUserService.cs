/*
 * Fifty-one WCF operations for client users and the records they manage: form types, integrations,
 * views, chat, web api entries, licences and service state. Every operation takes a UserRequest.
 * All return a UserResponse except GetUserMobileID, which returns a CustomerResponse. Operation
 * names default to method names, so UsersOutOfSistem and ChangeChateState keep their spelling on
 * the wire.
 */
using System.ServiceModel;
using Tellera.Manager.Service.Messages.Request;
using Tellera.Manager.Service.Messages.Response;

namespace Tellera.Manager.Service.Contracts
{
    /// <summary>
    /// Client user, form type, integration, view, chat and web api operations.
    /// </summary>
    [ServiceContract]
    public interface IUserService
    {
        [OperationContract]
        UserResponse Login(UserRequest request);

        [OperationContract]
        UserResponse LogOff(UserRequest request);

        [OperationContract]
        UserResponse SaveUsers(UserRequest request);

        [OperationContract]
        UserResponse GetUsers(UserRequest request);

        [OperationContract]
        UserResponse GetUserList(UserRequest request);

        [OperationContract]
        UserResponse ChangeUserPsw(UserRequest request);

        [OperationContract]
        UserResponse GetUserID(UserRequest request);

        /// <summary>
        /// This is the only operation here whose response is a CustomerResponse. Clients
        /// deserialize that type for it, so changing the return type changes its message.
        /// </summary>
        [OperationContract]
        CustomerResponse GetUserMobileID(UserRequest request);

        [OperationContract]
        UserResponse GetActiveUserCount(UserRequest request);

        [OperationContract]
        UserResponse UsersOutOfSistem(UserRequest request);

        [OperationContract]
        UserResponse DeleteUsers(UserRequest request);

        [OperationContract]
        UserResponse PreviousNextUser(UserRequest request);

        [OperationContract]
        UserResponse GetUserInformationList(UserRequest request);

        [OperationContract]
        UserResponse GetWorkFlowActionID(UserRequest request);

        [OperationContract]
        UserResponse SaveFormType(UserRequest request);

        [OperationContract]
        UserResponse GetFormType(UserRequest request);

        [OperationContract]
        UserResponse GetFormTypeID(UserRequest request);

        /// <summary>
        /// Beyond Save, Get, GetID, Delete and PreviousNext, form types have one more operation,
        /// GetFormTypeIDProject, which takes the same UserRequest as GetFormTypeID.
        /// </summary>
        [OperationContract]
        UserResponse GetFormTypeIDProject(UserRequest request);

        [OperationContract]
        UserResponse DeleteFormType(UserRequest request);

        [OperationContract]
        UserResponse PreviousNextFormType(UserRequest request);

        [OperationContract]
        UserResponse SaveIntegration(UserRequest request);

        [OperationContract]
        UserResponse GetIntegration(UserRequest request);

        [OperationContract]
        UserResponse GetIntegrationID(UserRequest request);

        [OperationContract]
        UserResponse DeleteIntegration(UserRequest request);

        [OperationContract]
        UserResponse PreviousNextIntegration(UserRequest request);

        /// <summary>
        /// GetDbList, GetIntegrationDocumentList and GetDocumentColList extend the integration set.
        /// By name they narrow from databases to documents to columns, but each is a separate call,
        /// and nothing in the contract ties them to that order.
        /// </summary>
        [OperationContract]
        UserResponse GetDbList(UserRequest request);

        [OperationContract]
        UserResponse GetIntegrationDocumentList(UserRequest request);

        [OperationContract]
        UserResponse GetDocumentColList(UserRequest request);

        [OperationContract]
        UserResponse GetServiceVersion(UserRequest request);

        [OperationContract]
        UserResponse UpdateClientLicense(UserRequest request);

        [OperationContract]
        UserResponse GetClientLicense(UserRequest request);

        [OperationContract]
        UserResponse GetUserActivity(UserRequest request);

        [OperationContract]
        UserResponse GetManagerUserService(UserRequest request);

        [OperationContract]
        UserResponse SystemStartStop(UserRequest request);

        /// <summary>
        /// Views have only Save, GetID and Delete; this contract has no Get or PreviousNext
        /// operation for them.
        /// </summary>
        [OperationContract]
        UserResponse SaveView(UserRequest request);

        [OperationContract]
        UserResponse GetViewID(UserRequest request);

        [OperationContract]
        UserResponse DeleteView(UserRequest request);

        /// <summary>
        /// The eight chat operations match those of IManagerUserService by name and order but use
        /// UserRequest and UserResponse. Client and manager chat calls therefore go to different
        /// contracts.
        /// </summary>
        [OperationContract]
        UserResponse SaveChat(UserRequest request);

        [OperationContract]
        UserResponse GetChatList(UserRequest request);

        [OperationContract]
        UserResponse GetChatID(UserRequest request);

        [OperationContract]
        UserResponse GetChatState(UserRequest request);

        [OperationContract]
        UserResponse SaveChatGroup(UserRequest request);

        [OperationContract]
        UserResponse GetChatGroupList(UserRequest request);

        [OperationContract]
        UserResponse GetChatGroupID(UserRequest request);

        [OperationContract]
        UserResponse ChangeChateState(UserRequest request);

        /// <summary>
        /// Like users, form types and integrations, web api entries have Save, Get, GetID, Delete
        /// and PreviousNext operations.
        /// </summary>
        [OperationContract]
        UserResponse SaveWebApi(UserRequest request);

        [OperationContract]
        UserResponse GetWebApi(UserRequest request);

        [OperationContract]
        UserResponse GetWebApiID(UserRequest request);

        [OperationContract]
        UserResponse DeleteWebApi(UserRequest request);

        [OperationContract]
        UserResponse PreviousNextWebApi(UserRequest request);

        [OperationContract]
        UserResponse CreateTestDatabase(UserRequest request);
    }
}
