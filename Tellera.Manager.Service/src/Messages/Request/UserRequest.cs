/*
 * Holds the input for a user-related service call as a data contract that derives from
 * BaseRequest. Each property is a DataMember, so each one is sent with the message.
 */
using System;
using System.Runtime.Serialization;
using Tellera.Manager.Service.Base;
using Tellera.Manager.Service.Models.Designer;

namespace Tellera.Manager.Service.Messages.Request
{
    /// <summary>
    /// Under data-contract serialization only DataMember-marked properties travel, so a new
    /// property without the attribute is silently dropped.
    /// </summary>
    [DataContract]
    public class UserRequest : BaseRequest
    {
        [DataMember]
        public OctopusClientUsers Users { get; set; }

        [DataMember]
        public String Name { get; set; }

        [DataMember]
        public int Type { get; set; }

        [DataMember]
        public OctopusFormTypes FormTypes { get; set; }

        [DataMember]
        public OctopodWebApi WebApi { get; set; }

        [DataMember]
        public OctopusIntegration OctopusIntegration { get; set; }

        /// <summary>
        /// No Name is set on DataMember, so the wire name is the property name exactly, lowercase
        /// included; renaming one changes the contract.
        /// </summary>
        [DataMember]
        public string formname { get; set; }

        [DataMember]
        public string dbname { get; set; }

        /// <summary>
        /// A caller that omits an int or bool member gets 0 or false, indistinguishable from a sent
        /// zero.
        /// </summary>
        [DataMember]
        public int documentid { get; set; }

        [DataMember]
        public bool GetLastDate { get; set; }

        [DataMember]
        public string usersid { get; set; }

        [DataMember]
        public string ManagerClient { get; set; }

        [DataMember]
        public int projectid { get; set; }

        [DataMember]
        public int manageruserid { get; set; }

        [DataMember]
        public string mail { get; set; }


        [DataMember]
        public OctopusParams OctopusParams { get; set; }

        [DataMember]
        public string externalIP { get; set; }

        /// <summary>
        /// The serializer writes a byte array as base64 text.
        /// </summary>
        [DataMember]
        public byte[] chatfilelist { get; set; }

    }
}
