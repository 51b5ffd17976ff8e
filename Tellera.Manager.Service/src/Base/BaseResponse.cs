/*
 * Carries the common result of a service call: a list of typed messages, result payloads (Results
 * array or single Item), a count, an id and mobile grid data. Internal helpers append Info or
 * Error entries to MessageList. HasError and HasResult are computed from the current contents
 * rather than stored. The constructor creates the message list, and every Add method relies on
 * that list existing.
 */
using Tellera.Manager.Service.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Runtime.Serialization;

namespace Tellera.Manager.Service.Base
{
    [DataContract]
    public class BaseResponse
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
        /// Derived from MessageList: true as soon as any entry has a type other than Info. The
        /// setter discards what is assigned, so the flag follows only the message types.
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

        private bool hasMessage;
        /// <summary>
        /// Stored flag, set to true by AddMessage; unlike HasError it is not recomputed from the
        /// list.
        /// </summary>
        [DataMember]
        public bool HasMessage
        {
            get
            {
                return hasMessage;
            }
            set
            {
                hasMessage = value;
            }
        }

        /// <summary>
        /// Creating the list here is what lets the Add helpers append without a null check;
        /// replacing MessageList with null afterwards makes them throw NullReferenceException.
        /// </summary>
        public BaseResponse()
        {
            this.MessageList = new List<RestResponseMessage>();
        }

        internal void AddResponseMessage(string message, RestResponseMessageType type)
        {
            var responseMessage = new RestResponseMessage();
            responseMessage.Message = message;
            responseMessage.Type = type;
            messageList.Add(responseMessage);
        }

        internal void AddMessage(string message)
        {
            AddResponseMessage(message, RestResponseMessageType.Info);
            HasMessage = true;
        }

        /// <summary>
        /// Formats with string.Format before adding an Info message, e.g. ("Saved {0} rows", 3)
        /// gives "Saved 3 rows"; a placeholder index with no matching argument throws
        /// FormatException.
        /// </summary>
        internal void AddMessage(string message, params object[] args)
        {
            string mesaj = string.Format(message, args);

            AddMessage(mesaj);
        }

        internal void AddError(Exception ex)
        {
            AddError(ex.Message);
        }

        /// <summary>
        /// Appends an Error-type entry, which is what makes HasError return true.
        /// </summary>
        internal void AddError(string error)
        {
            AddResponseMessage(error, RestResponseMessageType.Error);
            HasError = true;
        }

        /// <summary>
        /// Adds one Error entry per string, in list order; an empty list adds nothing and a null
        /// list throws.
        /// </summary>
        internal void AddError(List<string> messageList)
        {
            foreach (string item in messageList)
            {
                AddError(item);
            }
        }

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

        /// <summary>
        /// &amp;&amp; binds tighter than ||, so this is true when Results has at least one element
        /// or Item is set. For example an empty Results array with a null Item gives false, and a
        /// null Results with a non-null Item gives true. The setter ignores input.
        /// </summary>
        [DataMember]
        public bool HasResult
        {
            get
            {
                return Results != null && Results.Count() > 0 || Item != null;
            }
            set
            {

            }
        }


        /// <summary>
        /// Set independently of Results; nothing here derives it from the array length.
        /// </summary>
        private int count;
        [DataMember]
        public int Count
        {
            get
            {
                return count;
            }
            set
            {
                count = value;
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

        private string dataTableMobile;
        [DataMember]
        public string DataTableMobile
        {
            get
            {
                return dataTableMobile;
            }
            set
            {
                dataTableMobile = value;
            }
        }

        private System.Collections.Generic.IList<GridColumnList> dataTableMobileColList;

        [DataMember]
        public System.Collections.Generic.IList<GridColumnList> DataTableMobileColList
        {
            get { return dataTableMobileColList; }
            set { dataTableMobileColList = value; }
        }
    }
}
