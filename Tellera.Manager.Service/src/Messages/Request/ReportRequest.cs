/*
 * Collects the inputs of a report call as a data contract. Each DataMember property is serialized
 * under its own name, so the mixed casing here, such as sql beside FormID, is exactly what callers
 * must send. Members left out of a message keep their type defaults.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using Tellera.Manager.Service.Base;
using Tellera.Manager.Service.Models.Designer;

namespace Tellera.Manager.Service.Messages.Request
{
    [DataContract]
    public class ReportRequest : BaseRequest
    {
        [DataMember]
        public string sql { get; set; }
        [DataMember]
        public bool onlyheader { get; set; }
        [DataMember]
        public bool local { get; set; }

        [DataMember]
        public string tablename  { get; set; }
        [DataMember]
        public int ProjeID  { get; set; }

        [DataMember]
        public string FormID { get; set; }
        [DataMember]
        public int type { get; set; }
        [DataMember]
        public IList<ReportFields> fields { get; set; }
        [DataMember]
        public Dictionary<string, string>  datarow { get; set; }
        [DataMember]
        public List<string>  cols { get; set; }
        [DataMember]
        public string FieldName { get; set; }
        [DataMember]
        public Dictionary<string, string> formdata { get; set; }

        /// <summary>
        /// A plain string serialized as is, separate from the formdata dictionary, so one message
        /// can carry both.
        /// </summary>
        [DataMember]
        public string formdatamobile { get; set; }
        [DataMember]
        public string query { get; set; }
        [DataMember]
        public string formname { get; set; }
        /// <summary>
        /// One ReportFields instance, apart from the fields list above, which holds many; the
        /// property shares its type's name.
        /// </summary>
        [DataMember]
        public ReportFields ReportFields { get; set; }

        [DataMember]
        public string value { get; set; }
        [DataMember]
        public bool ReportUser { get; set; }
        [DataMember]
        public string griddata { get; set; }
    }
}
