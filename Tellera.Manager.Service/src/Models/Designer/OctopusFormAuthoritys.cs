/*
 * Holds one authority entry for a form: string identifiers for the entry and the form, four
 * integer codes, and two strings for users and items. All of them are DataMember properties over
 * private fields. It has no TableProperty or PrimaryKey, so unlike the other models here it names
 * no table or key.
 */
using System;
using System.Runtime.Serialization;
using TELLERA.Repository.Attributes;
namespace Tellera.Manager.Service.Models.Designer
{
    [Serializable]
    [DataContract]
    public class OctopusFormAuthoritys
    {
        private string _authorityID;
        private string _formID;
        private int _authorityType;
        private int _authority;
        private int _authorityUsersType;
        private string _authorityUsers;
        private string _authorityItems;
        private int _authorityState;

        [DataMember]
        public string AuthorityID
        {
            get { return _authorityID;}
            set { _authorityID = value;}
        }

        [DataMember]
        public string FormID
        {
            get { return _formID; }
            set { _formID = value; }
        }

        /// <summary>
        /// AuthorityType, Authority, AuthorityUsersType and AuthorityState are raw ints with no
        /// range checks. Any value, including 0 when unset, passes through unchanged.
        /// </summary>
        [DataMember]
        public int AuthorityType
        {
            get { return _authorityType; }
            set { _authorityType = value; }
        }

        [DataMember]
        public int Authority
        {
            get { return _authority; }
            set { _authority = value; }
        }

        [DataMember]
        public int AuthorityUsersType
        {
            get { return _authorityUsersType; }
            set { _authorityUsersType = value; }
        }

        /// <summary>
        /// AuthorityUsers and AuthorityItems are single strings rather than collections, and they
        /// are null until assigned.
        /// </summary>
        [DataMember]
        public string AuthorityUsers
        {
            get { return _authorityUsers; }
            set { _authorityUsers = value; }
        }

        [DataMember]
        public string AuthorityItems
        {
            get { return _authorityItems; }
            set { _authorityItems = value; }
        }

        [DataMember]
        public int AuthorityState
        {
            get { return _authorityState; }
            set { _authorityState = value; }
        }
    }
}
