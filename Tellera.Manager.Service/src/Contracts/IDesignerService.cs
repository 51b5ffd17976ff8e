/*
 * Fourteen WCF operations for designer projects, their workflow actions and mail; every one takes
 * a DesignerRequest and returns a DesignerResponse. Since the signatures carry nothing else, what
 * a call works on comes only from the operation chosen and the request's fields. Unlike
 * ICustomerApi, no operation has WebGet or WebInvoke. Wire names default to method names, so
 * GetProjectIDofNumber and the others must keep their spelling for existing callers.
 */
using System.ServiceModel;
using Tellera.Manager.Service.Messages.Request;
using Tellera.Manager.Service.Messages.Response;

namespace Tellera.Manager.Service.Contracts
{
    /// <summary>
    /// Designer project, workflow and mail operations.
    /// </summary>
    [ServiceContract]
    public interface IDesignerService
    {
        [OperationContract]
        DesignerResponse SaveProject(DesignerRequest request);

        [OperationContract]
        DesignerResponse SaveCustomerProject(DesignerRequest request);

        [OperationContract]
        DesignerResponse GetProjectList(DesignerRequest request);

        [OperationContract]
        DesignerResponse GetProjectUpdateDate(DesignerRequest request);

        [OperationContract]
        DesignerResponse GetProjectID(DesignerRequest request);

        [OperationContract]
        DesignerResponse GetProjectCount(DesignerRequest request);

        [OperationContract]
        DesignerResponse RemoveProject(DesignerRequest request);

        [OperationContract]
        DesignerResponse CopyProject(DesignerRequest request);

        [OperationContract]
        DesignerResponse GetWorkFlowActionList(DesignerRequest request);

        /// <summary>
        /// The mail operations share DesignerRequest with the project operations, so a change to
        /// that type alters the message of all fourteen operations.
        /// </summary>
        [OperationContract]
        DesignerResponse SendEmail(DesignerRequest request);

        [OperationContract]
        DesignerResponse GetMailLogs(DesignerRequest request);

        [OperationContract]
        DesignerResponse DeleteMailLog(DesignerRequest request);

        [OperationContract]
        DesignerResponse ChangeProject(DesignerRequest request);

        [OperationContract]
        DesignerResponse GetProjectIDofNumber(DesignerRequest request);
    }
}
