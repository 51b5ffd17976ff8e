/*
 * Response contract for customer operations, extending BaseResponse with one customer record, one
 * assistant record and lists of each. Single-record and list results sit in separate members,
 * alongside the inherited untyped Results and Item. All four added members are plain DataMembers
 * that stay null until set.
 */
using Tellera.Manager.Service.Base;
using Tellera.Manager.Service.Models.Designer;
using System.Collections.Generic;
using System.Web;
using System.Runtime.Serialization;

namespace Tellera.Manager.Service.Messages.Response
{
    [DataContract]
    public class CustomerResponse : BaseResponse
    {
        /// <summary>
        /// Holds one record despite the plural name; lists go in CustomerList.
        /// </summary>
        private OctopusCustomers customers;
        [DataMember]
        public OctopusCustomers Customers
        {
            get
            {
                return customers;
            }
            set
            {
                customers = value;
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
        /// Typed list result, separate from the inherited Results array, so the inherited HasResult
        /// does not look at it.
        /// </summary>
        private IList<OctopusCustomers> _customerList;
        [DataMember]
        public IList<OctopusCustomers> CustomerList
        {
            get
            {
                return _customerList;
            }
            set
            {
                _customerList = value;
            }
        }

        /// <summary>
        /// Null unless set; an empty list and a missing list serialize differently.
        /// </summary>
        private IList<OctopodAssistant> _assistantsList;
        [DataMember]
        public IList<OctopodAssistant> AssistantsList
        {
            get
            {
                return _assistantsList;
            }
            set
            {
                _assistantsList = value;
            }
        }
    }
}
