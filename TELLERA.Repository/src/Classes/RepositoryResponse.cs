/*
 * Holds a call's outcome: an id, a string or double result, a list or single item of T, and
 * messages. HasError is true only when MessageList is non-null and non-empty, and its setter
 * ignores assignments.
 */
using System.Collections.Generic;
using System.Linq;

namespace TELLERA.Repository.Classes
{
    public class RepositoryResponse<T>
    {
        public RepositoryResponse()
        {
            // Starting with an empty list makes HasError false and lets callers Add messages at
            // once.
            MessageList = new List<string>();
        }

        public int Id { get; set; }
        public string ResultString { get; set; }
        public double ResultDouble { get; set; }
        public IList<T> ResultList { get; set; }
        public T ResultItem { get; set; }

        public List<string> MessageList { get; set; }

        public bool HasError
        {
            get => MessageList != null && MessageList.Any();
            set { }
        }
    }
}
