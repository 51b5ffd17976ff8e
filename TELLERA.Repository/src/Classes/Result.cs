/*
 * Carries the outcome of a repository or provider call: an error message, scalar results, a list
 * or single T, and possibly an open reader. HasError derives only from Error being non-empty, and
 * its setter discards values.
 */
using System;
using System.Collections.Generic;
using System.Data;

namespace TELLERA.Repository.Classes
{
    public class Result<T> : IDisposable
    {
        public int ID { get; set; }
        public string Error { get; set; }
        public object Value { get; set; }
        public int ResultInt { get; set; }
        public string ResultStr { get; set; }
        public double ResultDouble { get; set; }
        public IList<T> ResultList { get; set; }
        public T ResultT { get; set; }
        /// <summary>
        /// Dispose does nothing, so a reader held here must be closed by whoever reads it.
        /// </summary>
        public IDataReader Reader { get; set; }

        public bool HasError
        {
            get => !string.IsNullOrEmpty(Error);
            set { }
        }


        public void Dispose()
        {
        }
    }
}
