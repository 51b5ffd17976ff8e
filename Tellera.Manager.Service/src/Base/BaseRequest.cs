/*
 * Defines the data-contract fields shared by every service request. These cover the caller's auth
 * ticket and user id, customer identity and connection details, UI language, login type, paging
 * and result-shaping flags, and database selection hints. Subclasses such as CustomerRequest and
 * FormsRequest add operation-specific members on top. BaseService.SetContextUser reads AuthTicket,
 * LoginType, CustomerType, lang and UserId from an instance to set the thread culture and check
 * the ticket. Every property is a plain field-backed DataMember except Base, which carries no
 * attribute and so is left out of the serialized contract.
 */
using Tellera.Manager.Service.Models;
using Tellera.Manager.Service.Models.Designer;
using System.Web;
using System.Runtime.Serialization;

namespace Tellera.Manager.Service.Base
{
    [DataContract]
    public abstract class BaseRequest
    {
        private string authTicket;
        /// <summary>
        /// Compared in BaseService against the stored ticket of an online user; a null ticket is
        /// turned into an empty string before the lookup.
        /// </summary>
        [DataMember]
        public string AuthTicket
        {
            get
            {
                return authTicket;
            }
            set
            {
                authTicket = value;
            }
        }
        private int id;
        [DataMember]
        public int Id
        {
            get
            {
                return id;
            }
            set
            {
                id = value;
            }
        }

        private int userId;
        [DataMember]
        public int UserId
        {
            get
            {
                return userId;
            }
            set
            {
                userId = value;
            }
        }

        private int customerID;
        [DataMember]
        public int CustomerID
        {
            get
            {
                return customerID;
            }
            set
            {
                customerID = value;
            }
        }
        private int customerType;
        [DataMember]
        public int CustomerType
        {
            get
            {
                return customerType;
            }
            set
            {
                customerType = value;
            }
        }

        private string customerUrl;
        [DataMember]
        public string CustomerUrl
        {
            get { return customerUrl; }
            set { customerUrl = value; }
        }

        private string customerSqlUser;
        [DataMember]
        public string CustomerSqlUser
        {
            get { return customerSqlUser; }
            set { customerSqlUser = value; }
        }

        private string customerSqlUserPsw;
        [DataMember]
        public string CustomerSqlUserPsw
        {
            get { return customerSqlUserPsw; }
            set { customerSqlUserPsw = value; }
        }

        /// <summary>
        /// Defaults to false, so a client that omits it gets no active-only filtering flag.
        /// </summary>
        private bool onlyActiveItems;
        [DataMember]
        public bool OnlyActiveItems
        {
            get
            {
                return onlyActiveItems;
            }
            set
            {
                onlyActiveItems = value;
            }
        }

        /// <summary>
        /// Nullable so that an absent page index stays null rather than becoming 0 on
        /// deserialization.
        /// </summary>
        private int? pageIndex;
        [DataMember]
        public int? PageIndex
        {
            get
            {
                return pageIndex;
            }
            set
            {
                pageIndex = value;
            }
        }

        /// <summary>
        /// Nullable like PageIndex; null means the client sent no page size.
        /// </summary>
        private int? pageSize;
        [DataMember]
        public int? PageSize
        {
            get
            {
                return pageSize;
            }
            set
            {
                pageSize = value;
            }
        }

        /// <summary>
        /// Explicit false default, matching the bool default; it only matters when the member is
        /// missing from the payload.
        /// </summary>
        private bool onlyCount = false;
        [DataMember]
        public bool OnlyCount
        {
            get
            {
                return onlyCount;
            }
            set
            {
                onlyCount = value;
            }
        }

        /// <summary>
        /// Declared as object, so any concrete element type must be known to the data-contract
        /// serializer for the array to round-trip.
        /// </summary>
        private object[] results;
        [DataMember]
        public object[] Results
        {
            get
            {
                return results;
            }
            set
            {
                results = value;
            }
        }

        private object item;
        [DataMember]
        public object Item
        {
            get
            {
                return item;
            }
            set
            {
                item = value;
            }
        }

        private LoginType loginType;
        /// <summary>
        /// Decides in BaseService which user table is checked and whether the configured manager
        /// connection or the caller-supplied connection is used.
        /// </summary>
        [DataMember]
        public LoginType LoginType
        {
            get
            {
                return loginType;
            }
            set
            {
                loginType = value;
            }
        }

        private string _lang;

        /// <summary>
        /// Passed to the CultureInfo constructor in BaseService, so it must be a valid culture
        /// name; null or an unknown name makes that constructor throw before the ticket check runs.
        /// </summary>
        [DataMember]
        public string lang
        {
            get
            {
                return _lang;
            }
            set
            {
                _lang = value;
            }
        }

        private string _entDb;

        [DataMember]
        public string EntDb
        {
            get
            {
                return _entDb;
            }
            set
            {
                _entDb = value;
            }
        }

        private bool _testDb;

        [DataMember]
        public bool TestDb
        {
            get
            {
                return _testDb;
            }
            set
            {
                _testDb = value;
            }
        }

        /// <summary>
        /// Returns the same instance typed as BaseRequest, so derived requests can be handed to
        /// code that expects the base type; it has no DataMember and is not serialized.
        /// </summary>
        public BaseRequest Base
        {
            get
            {
                return this;
            }
        }
    }
}
