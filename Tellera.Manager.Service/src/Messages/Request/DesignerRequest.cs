/*
 * Carries the inputs of a designer call as a data contract. Only members marked DataMember are
 * serialized, each under its own property name, so renaming a property changes the name a caller
 * must send.
 */
using System.Collections.Generic;
using Tellera.Manager.Service.Base;
using Tellera.Manager.Service.Models.Designer;
using System.Runtime.Serialization;

namespace Tellera.Manager.Service.Messages.Request
{
    [DataContract]
    public class DesignerRequest : BaseRequest
    {
        [DataMember]
        public int projectid { get; set; }
        [DataMember]
        public string formname { get; set; }
        [DataMember]
        public int recordid { get; set; }
        [DataMember]
        public string griddata { get; set; }
        [DataMember]
        public string actionid { get; set; }
        [DataMember]
        public string ids { get; set; }
        [DataMember]
        public OctopusProject Project { get; set; }
        [DataMember]
        public string ClientHost { get; set; }
        [DataMember]
        public bool OpenForm { get; set; }
        /// <summary>
        /// Serialized as a collection of key and value pairs, and stays null when the caller leaves
        /// it out of the message.
        /// </summary>
        [DataMember]
        public Dictionary<string, string> formdata { get; set; }
    }
}
