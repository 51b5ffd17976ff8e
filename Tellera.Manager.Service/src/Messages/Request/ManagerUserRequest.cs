/*
 * Holds the inputs of a manager user call as a data contract, with each DataMember property sent
 * under its own name; members a caller leaves out keep their default of zero, false or null.
 */
using System.Runtime.Serialization;
using Tellera.Manager.Service.Base;
using Tellera.Manager.Service.Models.Designer;

namespace Tellera.Manager.Service.Messages.Request
{
    [DataContract]
    public class ManagerUserRequest : BaseRequest
    {
        [DataMember]
        public string UserName { get; set; }
        [DataMember]
        public int Type { get; set; }
        [DataMember]
        public OctopusManagerUsers Users { get; set; }
        [DataMember]
        public string IpAdress { get; set; }
        [DataMember]
        public string ManagerClient { get; set; }
        [DataMember]
        public string Name { get; set; }
        [DataMember]
        public string dbname { get; set; }

        [DataMember]
        public int documentid { get; set; }
        [DataMember]
        public int projectid { get; set; }

        /// <summary>
        /// Travels as a base64 string when the contract is written as XML.
        /// </summary>
        [DataMember]
        public byte[] chatfilelist { get; set; }
    }
}
