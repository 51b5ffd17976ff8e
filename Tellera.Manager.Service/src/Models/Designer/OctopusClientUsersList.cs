/*
 * Carries one user row of the OCTOPOD_CLIENT_USERS table as a plain data object. Each public
 * property reads and writes its own private field with no checks or conversion, so it returns
 * whatever was last assigned. Every property is a DataMember. The repository attributes mark
 * UserID as primary key, three properties as VisibleFalse and UserOnline as NotUpdate. Unset
 * values stay at their language defaults: null strings, zero ints, false flags and
 * DateTime.MinValue for the last entry date.
 */
using System;
using System.Runtime.Serialization;
using TELLERA.Repository.Attributes;

namespace Tellera.Manager.Service.Models.Designer
{
    /// <summary>
    /// IsDbCreate is false here, while HataGunluguRpt and OctopusParams set it to true.
    /// </summary>
    [TableProperty(Name = "OCTOPOD_CLIENT_USERS", IsDbCreate = false)]
    public class OctopusClientUsersList
    {
        private int _userId;
        private string _userName;
        private string _userFullName;
        private string _userPassword;
        private string _userEmail;
        private bool _userManager;
        private bool _userActive;
        private int _userOpenProjectId;
        private string _userOpenForm;
        private String _userMenuStr;
        private String _userReturnUrl;
        private string _userColor;
        private bool _userOnline;
        private DateTime _userLastEntrDate;


        /// <summary>
        /// UserID is the only PrimaryKey member. Unlike the classes with a DbMap, this class
        /// declares no identity or length options.
        /// </summary>
        [DataMember] [PrimaryKey] public int UserID
        {
            get { return _userId; }
            set { _userId = value; }
        }

        [DataMember]
        public String UserName
        {
            get { return _userName; }
            set { _userName = value; }
        }

        [DataMember]
        public String UserFullName
        {
            get { return _userFullName; }
            set { _userFullName = value; }
        }

        [DataMember]
        public String UserPassword
        {
            get { return _userPassword; }
            set { _userPassword = value; }
        }

        [DataMember]
        public String UserEmail
        {
            get { return _userEmail; }
            set { _userEmail = value; }
        }

        [DataMember]
        public bool UserManager
        {
            get { return _userManager; }
            set { _userManager = value; }
        }

        [DataMember]
        public bool UserActive
        {
            get { return _userActive; }
            set { _userActive = value; }
        }

        /// <summary>
        /// A plain int, so an unset open project reads as 0.
        /// </summary>
        [DataMember]
        public int UserOpenProjectID
        {
            get { return _userOpenProjectId; }
            set { _userOpenProjectId = value; }
        }

        [DataMember]
        public String UserOpenForm
        {
            get { return _userOpenForm; }
            set { _userOpenForm = value; }
        }

        [DataMember]
        [VisibleFalse]
        public String UserMenuStr
        {
            get { return _userMenuStr; }
            set { _userMenuStr = value; }
        }

        [DataMember]
        [VisibleFalse]
        public String UserReturnUrl
        {
            get { return _userReturnUrl; }
            set { _userReturnUrl = value; }
        }

        [DataMember]
        public String UserColor
        {
            get { return _userColor; }
            set { _userColor = value; }
        }

        /// <summary>
        /// The NotUpdate marker sits on the property only; the setter itself still accepts and
        /// stores any value.
        /// </summary>
        [DataMember]
        [NotUpdate]
        public bool UserOnline
        {
            get { return _userOnline; }
            set { _userOnline = value; }
        }

        [DataMember]
        [VisibleFalse]
        public DateTime UserLastEntrDate
        {
            get { return _userLastEntrDate; }
            set { _userLastEntrDate = value; }
        }
    }
}
