/*
 * Twenty-four WCF operations for reports, report fields, query data, and table and view metadata,
 * each shaped as ReportResponse Op(ReportRequest). One request type serves listing, counting,
 * saving and removing alike. Whatever each operation needs must therefore be carried by that type,
 * and extending ReportRequest for one operation extends the message of all of them. Each wire name
 * is the method name by default, so renames break existing clients.
 */
using System.ServiceModel;
using Tellera.Manager.Service.Messages.Request;
using Tellera.Manager.Service.Messages.Response;

namespace Tellera.Manager.Service.Contracts
{
    /// <summary>
    /// Report, query and table metadata operations.
    /// </summary>
    [ServiceContract]
    public interface IReports
    {
        [OperationContract]
        ReportResponse ReportResult(ReportRequest request);

        [OperationContract]
        ReportResponse TablesList(ReportRequest request);

        [OperationContract]
        ReportResponse ViewsList(ReportRequest request);

        [OperationContract]
        ReportResponse TableColList(ReportRequest request);

        [OperationContract]
        ReportResponse TablesCount(ReportRequest request);

        [OperationContract]
        ReportResponse ViewsCount(ReportRequest request);

        [OperationContract]
        ReportResponse GetFormReportsColumns(ReportRequest request);

        [OperationContract]
        ReportResponse GetFormDetailReportsColumns(ReportRequest request);

        [OperationContract]
        ReportResponse GetReportsUserColumns(ReportRequest request);

        [OperationContract]
        ReportResponse GetReportsUserColumnsAndData(ReportRequest request);

        [OperationContract]
        ReportResponse GetReportsUserData(ReportRequest request);

        /// <summary>
        /// ReportFieldID, ReportFieldList, ReportFieldRemove and ReportFieldControl make up the
        /// report field set. The contract has no operation named ReportFieldSave, and no
        /// previous/next operation for fields.
        /// </summary>
        [OperationContract]
        ReportResponse ReportFieldID(ReportRequest request);

        [OperationContract]
        ReportResponse ReportFieldList(ReportRequest request);

        [OperationContract]
        ReportResponse ReportFieldRemove(ReportRequest request);

        [OperationContract]
        ReportResponse ReportFieldControl(ReportRequest request);

        [OperationContract]
        ReportResponse GetQueryDataDataTable(ReportRequest request);

        [OperationContract]
        ReportResponse GetQueryDataSelectList(ReportRequest request);

        [OperationContract]
        ReportResponse ReportFileList(ReportRequest request);

        [OperationContract]
        ReportResponse SaveAndUpdateData(ReportRequest request);

        [OperationContract]
        ReportResponse GetIfStateValue(ReportRequest request);

        [OperationContract]
        ReportResponse GetIntegrationDbName(ReportRequest request);

        [OperationContract]
        ReportResponse GetLastErrorList(ReportRequest request);

        [OperationContract]
        ReportResponse CreateTempTable(ReportRequest request);

        [OperationContract]
        ReportResponse GetProjectOldDateList(ReportRequest request);
    }
}
