/*
 * Bundles what is sent for an extra form tied to a master form: form, table and project
 * identifiers, rows to delete as one string, the record id and detail index, field values,
 * uploaded files, and caller context such as user, connection, language and host. It is a data
 * contract with no logic, and every property is a DataMember.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using Tellera.Manager.Service.Models.Designer;

namespace Tellera.Manager.Service.Models
{
    [DataContract]
    public class ExtraFormData
    {
        [DataMember]
        public string MasterFormName { get; set; }
        [DataMember]
        public string ExtraFormName { get; set; }
        [DataMember]
        public string ExtraTableName { get; set; }
        [DataMember]
        public int ExtraProjectID { get; set; }
        [DataMember]
        public string ExtraDeleteRows { get; set; }

        [DataMember]
        public int FormRecordID { get; set; }
        [DataMember]
        public int DetailIndex { get; set; }
        /// <summary>
        /// Dictionary keys are unique, so each field name carries exactly one value.
        /// </summary>
        [DataMember]
        public Dictionary<string, string> FormData { get; set; }

        [DataMember]
        public string FormDataMobile { get; set; }
        [DataMember]
        public IList<UploadFileList> FormUploadFile { get; set; }

        [DataMember]
        public int UserID { get; set; }
        [DataMember]
        public string Connection { get; set; }
        [DataMember]
        public string lang { get; set; }
        [DataMember]
        public string ClientHost { get; set; }
        [DataMember]
        public string EntDb { get; set; }
        [DataMember]
        public string ActionID { get; set; }
        [DataMember]
        public bool ExtraIsActive { get; set; }


    }
}
