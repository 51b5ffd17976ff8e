/*
 * Twenty WCF operations on form records, their files, queries, workflow start, Dll lookups and
 * integrations. All of them use one message pair: a FormsRequest in and a FormResponse out.
 * Because every operation uses the same request type, changing FormsRequest changes the message of
 * all twenty. Operation names default to method names, so GetExtraFormRecorID stays spelled as it
 * is on the wire.
 */
using System.ServiceModel;
using Tellera.Manager.Service.Messages.Request;
using Tellera.Manager.Service.Messages.Response;

namespace Tellera.Manager.Service.Contracts
{
    /// <summary>
    /// Form data, file and integration operations.
    /// </summary>
    [ServiceContract]
    public interface IFormsService
    {
        [OperationContract]
        FormResponse SaveAndUpdateDataNewForm(FormsRequest request);

        [OperationContract]
        FormResponse GetUserFormDataList(FormsRequest request);

        [OperationContract]
        FormResponse GetUserFormDetailList(FormsRequest request);

        [OperationContract]
        FormResponse RemoveDataNewForm(FormsRequest request);

        [OperationContract]
        FormResponse PreviousNextDocument(FormsRequest request);

        [OperationContract]
        FormResponse GetQueryCollList(FormsRequest request);

        [OperationContract]
        FormResponse StartWorkFlow(FormsRequest request);

        [OperationContract]
        FormResponse GetUserFormDataListDataTable(FormsRequest request);

        [OperationContract]
        FormResponse SaveAndUpdateDataQuery(FormsRequest request);

        [OperationContract]
        FormResponse GetUserFormFileList(FormsRequest request);

        [OperationContract]
        FormResponse GetFileID(FormsRequest request);

        [OperationContract]
        FormResponse RemoveFileID(FormsRequest request);

        [OperationContract]
        FormResponse UpdateOctopod(FormsRequest request);

        [OperationContract]
        FormResponse GetExtraFormRecorID(FormsRequest request);

        [OperationContract]
        FormResponse GetProjectReportFileList(FormsRequest request);

        /// <summary>
        /// By name, the four Dll operations run from assemblies to classes to methods to running
        /// one. Each is a separate call taking FormsRequest, and nothing in the contract enforces
        /// that order.
        /// </summary>
        [OperationContract]
        FormResponse GetDllList(FormsRequest request);

        [OperationContract]
        FormResponse GetDllClassList(FormsRequest request);

        [OperationContract]
        FormResponse GetDllClassMethodList(FormsRequest request);

        [OperationContract]
        FormResponse GetDllClassMethodRun(FormsRequest request);

        [OperationContract]
        FormResponse RunIntegration(FormsRequest request);
    }
}
