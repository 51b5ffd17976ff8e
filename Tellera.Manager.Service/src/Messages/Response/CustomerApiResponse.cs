/*
 * Standalone response for the customer API that does not derive from BaseResponse. It repeats
 * BaseResponse's message list, computed HasError and AddError helpers, and adds a raw object array
 * and a DataTable result. The constructor creates MessageList, and AddResponseMessage relies on it
 * being non-null.
 */
using Tellera.Manager.Service.Base;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace Tellera.Manager.Service.Messages.Response
{
    [DataContract]
    public class CustomerApiResponse
    {
        private List<RestResponseMessage> messageList;
        [DataMember]
        public List<RestResponseMessage> MessageList
        {
            get
            {
                return this.messageList;
            }
            set
            {
                this.messageList = value;
            }
        }

        /// <summary>
        /// True once any message is not Info; the setter discards assignments, so AddError's
        /// HasError = true has no effect and the flag comes only from the Error entry added.
        /// </summary>
        [DataMember]
        public bool HasError
        {
            get
            {
                return MessageList != null && MessageList.Any(p => p.Type != RestResponseMessageType.Info);
            }
            set
            {

            }
        }

        public CustomerApiResponse()
        {
            this.MessageList = new List<RestResponseMessage>();
        }

        /// <summary>
        /// No access modifier, so the field is private by default.
        /// </summary>
        object[] results;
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

        internal void AddResponseMessage(string message, RestResponseMessageType type)
        {
            var responseMessage = new RestResponseMessage();
            responseMessage.Message = message;
            responseMessage.Type = type;
            messageList.Add(responseMessage);
        }

        internal void AddError(string error)
        {
            AddResponseMessage(error, RestResponseMessageType.Error);
            HasError = true;
        }

        /// <summary>
        /// Only the exception's Message text is kept; the stack trace and inner exceptions are not
        /// added.
        /// </summary>
        internal void AddError(Exception ex)
        {
            AddError(ex.Message);
        }

        private DataTable resultData;
        /// <summary>
        /// XmlElement sets the element name "datatable" for XmlSerializer only; data-contract
        /// serialization still uses the property name ResultData.
        /// </summary>
        [XmlElement(ElementName = "datatable")]
        [DataMember]
        public DataTable ResultData
        {
            get
            {
                return resultData;
            }
            set
            {
                resultData = value;
            }
        }
    }
}
