/*
 * Carries the results of a form call as a data contract, with both a single UploadFileList and a
 * list of them, plus a table and parameter rows.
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
    public class FormResponse : BaseResponse
    {
        [DataMember]
        public List<SelectListItemTellera> SelectItemList { get; set; }
        [DataMember]
        public DataTable DataTable { get; set; }
        [DataMember]
        public IList<UploadFileList> UploadFileLists { get; set; }
        [DataMember]
        public UploadFileList UploadFileList { get; set; }
        [DataMember]
        public string SaveDateTime { get; set; }
        /// <summary>
        /// Each entry maps names to object values; values of types unknown to the serializer make
        /// serialization fail.
        /// </summary>
        [DataMember]
        public List<Dictionary<string, object>> Parameters { get; set; }
    }
}
