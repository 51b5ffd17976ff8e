/*
 * Twenty-two WCF operations for manager users, per-customer figures and chat; each takes a
 * ManagerUserRequest and returns a ManagerUserResponse. The user and chat operations have the same
 * names as those in IUserService but use the manager message types. The two contracts therefore
 * stay separate on the wire, and a change to one pair of types leaves the other untouched. Method
 * names become operation names by default, so ChangeChateState must keep its spelling.
 */
using System.ServiceModel;
using Tellera.Manager.Service.Messages.Request;
using Tellera.Manager.Service.Messages.Response;

namespace Tellera.Manager.Service.Contracts
{
    /// <summary>
    /// Manager user, customer statistics and chat operations.
    /// </summary>
    [ServiceContract]
    public interface IManagerUserService
    {
        [OperationContract]
        ManagerUserResponse Login(ManagerUserRequest request);

        [OperationContract]
        ManagerUserResponse LogOff(ManagerUserRequest request);

        [OperationContract]
        ManagerUserResponse SaveUsers(ManagerUserRequest request);

        [OperationContract]
        ManagerUserResponse GetUsers(ManagerUserRequest request);

        [OperationContract]
        ManagerUserResponse GetUserID(ManagerUserRequest request);

        /// <summary>
        /// GetUserIDTicket exists only in this contract; the other user operations around it all
        /// have namesakes in IUserService.
        /// </summary>
        [OperationContract]
        ManagerUserResponse GetUserIDTicket(ManagerUserRequest request);

        [OperationContract]
        ManagerUserResponse DeleteUsers(ManagerUserRequest request);

        [OperationContract]
        ManagerUserResponse PreviousNextUser(ManagerUserRequest request);

        /// <summary>
        /// This operation and the four GetCustomer operations after it take only a
        /// ManagerUserRequest, so whatever selects the customer must travel inside that type.
        /// </summary>
        [OperationContract]
        ManagerUserResponse GetCustomerManagerLease(ManagerUserRequest request);

        [OperationContract]
        ManagerUserResponse GetCustomerProjectCount(ManagerUserRequest request);

        [OperationContract]
        ManagerUserResponse GetCustomerTestDb(ManagerUserRequest request);

        [OperationContract]
        ManagerUserResponse GetCustomerFormCount(ManagerUserRequest request);

        [OperationContract]
        ManagerUserResponse GetCustomerUserCount(ManagerUserRequest request);

        [OperationContract]
        ManagerUserResponse GetClientParams(ManagerUserRequest request);

        [OperationContract]
        ManagerUserResponse SaveChat(ManagerUserRequest request);

        [OperationContract]
        ManagerUserResponse GetChatList(ManagerUserRequest request);

        [OperationContract]
        ManagerUserResponse GetChatID(ManagerUserRequest request);

        [OperationContract]
        ManagerUserResponse GetChatState(ManagerUserRequest request);

        [OperationContract]
        ManagerUserResponse SaveChatGroup(ManagerUserRequest request);

        [OperationContract]
        ManagerUserResponse GetChatGroupList(ManagerUserRequest request);

        [OperationContract]
        ManagerUserResponse GetChatGroupID(ManagerUserRequest request);

        [OperationContract]
        ManagerUserResponse ChangeChateState(ManagerUserRequest request);
    }
}
