/*
 * Request contract for form operations, extending BaseRequest. It carries form field values as a
 * string dictionary or a single mobile string, the form and table names, a project id, rows to
 * delete, uploaded files, a query string and an operation name. It also holds update flags, a
 * workflow list, the client host, extra form data with action id and form name, and a list of
 * parameter dictionaries. All members are plain field-backed DataMembers, so their property names,
 * including the lowercase ones, are the wire names clients must send.
 */
using Tellera.Manager.Service.Base;
using Tellera.Manager.Service.Models;
using Tellera.Manager.Service.Models.Designer;
using System.Collections.Generic;
using System.Web;

using System.Runtime.Serialization;

namespace Tellera.Manager.Service.Messages.Request
{
    [DataContract]
    public class FormsRequest : BaseRequest
    {
        private Dictionary<string, string> _formdata;
        /// <summary>
        /// Maps names to string values; it is null unless the client sends it, so readers must
        /// check before enumerating.
        /// </summary>
        [DataMember]
        public Dictionary<string, string> formdata
        {
            get
            {
                return _formdata;
            }
            set
            {
                _formdata = value;
            }
        }

        private string _formdatamobile;
        /// <summary>
        /// Single-string alternative to formdata; nothing here converts between the two.
        /// </summary>
        [DataMember]
        public string formdatamobile
        {
            get
            {
                return _formdatamobile;
            }
            set
            {
                _formdatamobile = value;
            }
        }

        private int _type;
        /// <summary>
        /// Wire name is "type"; it is unrelated to the inherited CustomerType.
        /// </summary>
        [DataMember]
        public int type
        {
            get
            {
                return _type;
            }
            set
            {
                _type = value;
            }
        }

        private string _formname;
        [DataMember]
        public string formname
        {
            get
            {
                return _formname;
            }
            set
            {
                _formname = value;
            }
        }

        private string _tablename;
        [DataMember]
        public string tablename
        {
            get
            {
                return _tablename;
            }
            set
            {
                _tablename = value;
            }
        }

        /// <summary>
        /// Explicit 0 default, the same as the int default, used when the client omits the member.
        /// </summary>
        private int _projectid = 0;
        [DataMember]
        public int projectid
        {
            get
            {
                return _projectid;
            }
            set
            {
                _projectid = value;
            }
        }

        private string _deleterows;
        [DataMember]
        public string deleterows
        {
            get
            {
                return _deleterows;
            }
            set
            {
                _deleterows = value;
            }
        }

        /// <summary>
        /// Null by default; the concrete list type must be serializable for deserialization to
        /// succeed.
        /// </summary>
        private IList<UploadFileList> _filelist;
        [DataMember]
        public IList<UploadFileList> filelist
        {
            get
            {
                return _filelist;
            }
            set
            {
                _filelist = value;
            }
        }

        private string _query;
        /// <summary>
        /// Plain text carried as sent; no processing happens in this class.
        /// </summary>
        [DataMember]
        public string query
        {
            get
            {
                return _query;
            }
            set
            {
                _query = value;
            }
        }

        private string _process;
        /// <summary>
        /// The backing field is named _process, but the serialized member takes the property name
        /// "proses"; renaming the property changes the contract.
        /// </summary>
        [DataMember]
        public string proses
        {
            get
            {
                return _process;
            }
            set
            {
                _process = value;
            }
        }

        private bool _update;
        /// <summary>
        /// Stored independently of updatestate; nothing here keeps the two consistent.
        /// </summary>
        [DataMember]
        public bool update
        {
            get
            {
                return _update;
            }
            set
            {
                _update = value;
            }
        }

        private int _updatestate;
        [DataMember]
        public int updatestate
        {
            get
            {
                return _updatestate;
            }
            set
            {
                _updatestate = value;
            }
        }

        private OctopusWorkFlowList _octopusWorkFlowList;
        [DataMember]
        public OctopusWorkFlowList OctopusWorkFlowList
        {
            get
            {
                return _octopusWorkFlowList;
            }
            set
            {
                _octopusWorkFlowList = value;
            }
        }

        private string _clientHost;
        [DataMember]
        public string ClientHost
        {
            get
            {
                return _clientHost;
            }
            set
            {
                _clientHost = value;
            }
        }

        /// <summary>
        /// Same name as its element type; the property name also becomes the serialized member
        /// name.
        /// </summary>
        private IList<ExtraFormData> _extraFormData;
        [DataMember]
        public IList<ExtraFormData> ExtraFormData
        {
            get
            {
                return _extraFormData;
            }
            set
            {
                _extraFormData = value;
            }
        }

        private string _actionid;
        [DataMember]
        public string actionid
        {
            get
            {
                return _actionid;
            }
            set
            {
                _actionid = value;
            }
        }

        private string _extraformname;
        [DataMember]
        public string extraformname
        {
            get
            {
                return _extraformname;
            }
            set
            {
                _extraformname = value;
            }
        }

        private List<Dictionary<string, object>> _parameters;
        /// <summary>
        /// Values are typed object, so each concrete value type must be known to the serializer for
        /// a round-trip.
        /// </summary>
        [DataMember]
        public List<Dictionary<string, object>> parameters
        {
            get
            {
                return _parameters;
            }
            set
            {
                _parameters = value;
            }
        }
    }
}
