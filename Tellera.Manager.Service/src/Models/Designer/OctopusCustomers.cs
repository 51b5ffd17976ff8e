/*
 * Holds one customer record as plain auto-properties with no logic: identity, contact details,
 * connection endpoints, credential strings and authority data. TableProperty ties the class to the
 * OCTOPOD_CUSTOMERS table, and PrimaryKey marks CustomerID as its key. DataContract, together with
 * DataMember on every property, lets DataContractSerializer carry all of them.
 */
using System.Runtime.Serialization;
using TELLERA.Repository.Attributes;

namespace Tellera.Manager.Service.Models.Designer
{
    [DataContract, TableProperty(Name = "OCTOPOD_CUSTOMERS")]
    public class OctopusCustomers
    {
        /// <summary>
        /// Because CustomerID is a non-nullable int, it reads 0 on a new instance until it is
        /// assigned.
        /// </summary>
        [DataMember, PrimaryKey]
        public int CustomerID
        {
            get; set;
        }


        /// <summary>
        /// CustomerType, CustomerSeller and CustomerConnectType are plain ints, so an unset value
        /// is 0 rather than null, and nothing here limits their range.
        /// </summary>
        [DataMember]
        public int CustomerType
        {
            get; set;
        }

        [DataMember]
        public string CustomerName
        {
            get; set;
        }

        [DataMember]
        public string CustomerTitle
        {
            get; set;
        }

        [DataMember]
        public string CustomerPhone
        {
            get; set;
        }


        [DataMember]
        public string CustomerContactPerson
        {
            get; set;
        }


        [DataMember]
        public string CustomerContactPhone
        {
            get; set;
        }

        [DataMember]
        public string CustomerAdress
        {
            get; set;
        }

        [DataMember]
        public int CustomerSeller
        {
            get; set;
        }

        [DataMember]
        public int CustomerConnectType
        {
            get; set;
        }

        [DataMember]
        public string CustomerConnectUrl
        {
            get; set;
        }        

        /// <summary>
        /// CustomerAuthority holds raw bytes and CustomerAuthoritySet holds a typed
        /// OctopusCustomerAuthority object; this class does nothing to keep the two in step.
        /// </summary>
        [DataMember]
        public byte[] CustomerAuthority
        {
            get; set;
        }

        [DataMember]
        public string CustomerExternalIP
        {
            get; set;
        }

        [DataMember]
        public string CustomerClientUrl
        {
            get; set;
        }

        [DataMember]
        public string CustomerMacAdress
        {
            get; set;
        }
        /// <summary>
        /// The SQL and client user name and password pairs are plain strings, and no length limits
        /// are declared for them here, unlike the DbMap lengths in the other model classes.
        /// </summary>
        [DataMember]
        public string CustomerSqlUserName
        {
            get; set;
        }
        [DataMember]
        public string CustomerSqlUserPsw
        {
            get; set;
        }
        [DataMember]
        public string CustomerClientUserName
        {
            get; set;
        }
        [DataMember]
        public string CustomerClientUserPsw
        {
            get; set;
        }

        [DataMember, VisibleFalse]
        public OctopusCustomerAuthority CustomerAuthoritySet
        {
            get; set;
        }

        [DataMember]
        public string CustomerVersion
        {
            get; set;
        }
    }
}
