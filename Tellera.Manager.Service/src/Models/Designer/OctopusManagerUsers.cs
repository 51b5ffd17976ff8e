/*
 * Describes one row of the OCTOPOD_MANAGER_USERS table. It holds login and contact fields, a
 * customer id, five UserCreate flags, active and admin flags, an online state and an auth ticket.
 * There is no DataContract, IsDbCreate setting or DbMap here, so UserID's PrimaryKey attribute is
 * the only key information this class gives the repository.
 */
using TELLERA.Repository.Attributes;
using System;
using System.Runtime.Serialization;

namespace Tellera.Manager.Service.Models.Designer
{
    [TableProperty(Name = "OCTOPOD_MANAGER_USERS")]
    public class OctopusManagerUsers
    {
        [DataMember]
        [PrimaryKey]
        public int UserID { get; set; }
        [DataMember]
        public DateTime CreateDate { get; set; }
        [DataMember]
        public DateTime UpdateDate { get; set; }
        [DataMember]
        public string UserName { get; set; }
        [DataMember]
        public string UserFullName { get; set; }
        [DataMember]
        public string UserPassword { get; set; }
        [DataMember]
        public string UserEmail { get; set; }
        [DataMember]
        public int UserCustomerID { get; set; }
        [DataMember]
        public bool UserCreateProject { get; set; }
        [DataMember]
        public bool UserCreateUser { get; set; }
        [DataMember]
        public bool UserCreateCustomer { get; set; }
        [DataMember]
        public bool UserCreateLicense { get; set; }
        [DataMember]
        public bool UserCreateIntegration { get; set; }
        [DataMember]
        public bool UserActive { get; set; }
        /// <summary>
        /// UserAdmin is the only property in this class flagged VisibleFalse.
        /// </summary>
        [VisibleFalse]
        [DataMember]
        public bool UserAdmin { get; set; }
        /// <summary>
        /// UserOnline and UserAuthTicket are the only two properties here that carry NotUpdate,
        /// which sets them apart from every other user field.
        /// </summary>
        [NotUpdate]
        [DataMember]
        public bool UserOnline { get; set; }
        [NotUpdate]
        [DataMember]
        public string UserAuthTicket { get; set; }
        /// <summary>
        /// The project customer ids are held in one string value rather than as a numeric column
        /// like UserCustomerID.
        /// </summary>
        [DataMember]
        public string UserProjectCustomersID { get; set; }

        [DataMember]
        public int UserChatState { get; set; }

        [DataMember]
        public bool UserProjectLook { get; set; }
    }
}
