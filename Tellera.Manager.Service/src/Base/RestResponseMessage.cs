/*
 * A single response message pairing its text with a RestResponseMessageType, which the response
 * classes use to tell Info entries from errors.
 */
using System;
using System.Web;

namespace Tellera.Manager.Service.Base
{
    public class RestResponseMessage
    {
        /// <summary>
        /// Only Info counts as non-error when HasError is computed; every other type marks the
        /// response as failed.
        /// </summary>
        private RestResponseMessageType type;
        public RestResponseMessageType Type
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

        private string message;
        public string Message
        {
            get
            {
                return message;
            }
            set
            {
                message = value;
            }
        }
    }
}
