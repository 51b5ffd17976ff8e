/*
 * Ten WCF operations, each taking a CustomerRequest and returning a CustomerResponse. They come in
 * two parallel sets of save, get, get by id, delete and previous/next: one set for customers, then
 * one for assistants. Each operation's wire name defaults to its method name, so renaming a method
 * breaks callers built against the old name.
 */
using System.ServiceModel;
using Tellera.Manager.Service.Messages.Request;
using Tellera.Manager.Service.Messages.Response;

namespace Tellera.Manager.Service.Contracts
{
    /// <summary>
    /// Customer and assistant definition operations.
    /// </summary>
    [ServiceContract]
    public interface ICustomerService
    {
        [OperationContract]
        CustomerResponse SaveCustomers(CustomerRequest request);

        [OperationContract]
        CustomerResponse GetCustomers(CustomerRequest request);

        [OperationContract]
        CustomerResponse GetCustomerID(CustomerRequest request);

        [OperationContract]
        CustomerResponse DeleteCustomers(CustomerRequest request);

        [OperationContract]
        CustomerResponse PreviousNextCustomer(CustomerRequest request);

        /// <summary>
        /// The assistant operations use the same CustomerRequest and CustomerResponse message types
        /// as the customer operations above, so a change to either type reaches both sets.
        /// </summary>
        [OperationContract]
        CustomerResponse SaveAssistant(CustomerRequest request);

        [OperationContract]
        CustomerResponse GetAssistants(CustomerRequest request);

        [OperationContract]
        CustomerResponse GetAssistantID(CustomerRequest request);

        [OperationContract]
        CustomerResponse DeleteAssistant(CustomerRequest request);

        [OperationContract]
        CustomerResponse PreviousNextAssistant(CustomerRequest request);
    }
}
