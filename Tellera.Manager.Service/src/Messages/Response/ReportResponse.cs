/*
 * Returns report results as a data contract, with data both as one DataTable and as a DataSet,
 * plus column, field, select item and file lists. Members left unset travel as null.
 */
using System.Collections.Generic;
using System.Data;
using System.Runtime.Serialization;
using Tellera.Manager.Service.Base;
using Tellera.Manager.Service.Models;
using Tellera.Manager.Service.Models.Designer;

namespace Tellera.Manager.Service.Messages.Response
{
    [DataContract]
    public class ReportResponse : BaseResponse
    {
        [DataMember]
        public DataTable DataTable { get; set; }
        [DataMember]
        public IList<TableColumnList> TableColumnLists { get; set; }
        [DataMember]
        public IList<HataGunluguRpt> LastErrorList { get; set; }
        [DataMember]
        public DataSet DataSet { get; set; }
        /// <summary>
        /// One item, separate from the ReportFields list of the same type below.
        /// </summary>
        [DataMember]
        public ReportFields ReportField { get; set; }
        [DataMember]
        public IList<ReportFields> ReportFields { get; set; }
        [DataMember]
        public IList<SelectListItemTellera> SelectListItemEmses { get; set; }
        [DataMember]
        public IList<FileList> FileLists { get; set; }
    }
}
