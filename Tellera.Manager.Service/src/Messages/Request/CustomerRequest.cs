/*
 * Request contract for customer operations. It adds a customer record, an assistant record and an
 * integer Type to the shared BaseRequest fields. All three are plain DataMembers with no defaults
 * beyond the CLR ones.
 */
using Tellera.Manager.Service.Base;
using Tellera.Manager.Service.Models.Designer;
using System;
using System.Web;
using System.Runtime.Serialization;

namespace Tellera.Manager.Service.Messages.Request
{
    [DataContract]
    public class CustomerRequest : BaseRequest
    {
        private OctopusCustomers customer;
        [DataMember]
        public OctopusCustomers Customer
        {
            get
            {
                return customer;
            }
            set
            {
                customer = value;
            }
        }

        private OctopodAssistant assistant;
        [DataMember]
        public OctopodAssistant Assistant
        {
            get
            {
                return assistant;
            }
            set
            {
                assistant = value;
            }
        }

        /// <summary>
        /// Separate from the inherited CustomerType; both are serialized, under different member
        /// names.
        /// </summary>
        private int type;
        [DataMember]
        public int Type
        {
            get
            {
                return type;
            }
            set
            {
                type = value;
            }
        }
    }
}
