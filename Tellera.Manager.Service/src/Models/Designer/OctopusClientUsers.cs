/*
 * Maps user records to a table named OCTOPOD_CLIENT_USERS for the TELLERA.Repository library.
 * Class and property attributes give the table name, the key and per-member flags such as
 * NotUpdate and VisibleFalse, while the private static DbMap supplies column lengths. Binary
 * members and their string twins sit side by side (UserMenu and UserMenuStr, UserImage and
 * UserImageBase64), and nothing in this class keeps each pair in step.
 */
using TELLERA.Repository;
using TELLERA.Repository.Attributes;
using TELLERA.Repository.DbMapping;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Tellera.Manager.Service.Models.Designer
{
    /// <summary>
    /// The table name spells OCTOPOD rather than Octopus, so searching the database for the class
    /// name will not find it.
    /// </summary>
    [TableProperty(Name = "OCTOPOD_CLIENT_USERS", IsDbCreate = true)]
    public class OctopusClientUsers
    {
        /// <summary>
        /// UserID is marked as the key twice, by this attribute and by IsPrimaryKey with IsIdentity
        /// in DbMap, so a change to the key must be made in both places.
        /// </summary>
        [PrimaryKey]
        [DataMember]
        public  int UserID { get; set; }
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
        public bool UserManager { get; set; }
        [DataMember]
        public bool UserActive { get; set; }
        [DataMember]
        public byte[] UserMenu { get; set; }
        [DataMember]
        public int UserOpenProjectID { get; set; }
        [DataMember]
        public string UserOpenForm { get; set; }
        /// <summary>
        /// UserMenuStr, UserReturnUrl and UserImageBase64 have no DbMap entry, and no code here
        /// sets them, so they stay null unless a caller assigns them.
        /// </summary>
        [DataMember]
        [VisibleFalse]
        public  string UserMenuStr { get; set; }
        [DataMember]
        [VisibleFalse]
        public string UserReturnUrl { get; set; }
        [DataMember]
        public string UserColor { get; set; }
        [DataMember]
        public byte[] UserImage { get; set; }
        [DataMember]
        [VisibleFalse]
        public  string UserImageBase64 { get; set; }
        [DataMember]
        [NotUpdate]
        public bool UserOnline { get; set; }
        [NotUpdate]
        [DataMember]
        public string UserAuthTicket { get; set; }
        [VisibleFalse]
        [DataMember]
        public DateTime UserLastEntrDate { get; set; }
        [DataMember]
        public int UserType { get; set; }
        [DataMember]
        public int UserChatState { get; set; }
        [DataMember]
        public string UserChatUsers { get; set; }
        [DataMember]
        public bool UserHiddenMenu { get; set; }

        /// <summary>
        /// Builds column settings for eleven members: the key UserID plus eight strings and two
        /// byte arrays. The DateTime, bool and other int properties get no entry in the returned
        /// list.
        /// </summary>
        static IList<MapList> DbMap()
        {

            DbMapping<OctopusClientUsers> mapping = new DbMapping<OctopusClientUsers>();
            // The setters do not check these lengths, so a 60-character UserName is accepted
            // despite the 50 given here. Length is -1 for the two byte arrays and UserChatUsers
            // instead of a fixed bound.
            mapping.AddDbMap<int>(p => p.UserID, new MapList { IsPrimaryKey = true, IsDbNull = true, IsIdentity = true })
                 .AddDbMap<string>(p => p.UserName, new MapList { Length = 50 })
                 .AddDbMap<string>(p => p.UserFullName, new MapList { Length = 50 })
                 .AddDbMap<string>(p => p.UserPassword, new MapList { Length = 50 })
                 .AddDbMap<string>(p => p.UserEmail, new MapList { Length = 150 })
                 .AddDbMap<string>(p => p.UserOpenForm, new MapList { Length = 250 })
                 .AddDbMap<string>(p => p.UserColor, new MapList { Length = 50 })
                 .AddDbMap<byte[]>(p => p.UserMenu, new MapList { Length = -1 })
                 .AddDbMap<string>(p => p.UserAuthTicket, new MapList { Length = 250 })
                 .AddDbMap<byte[]>(p => p.UserImage, new MapList { Length = -1 })
                 .AddDbMap<string>(p => p.UserChatUsers, new MapList { Length = -1 })
                 ;


            // The list built by the chain above is returned as is, one entry per AddDbMap call.
            return mapping.liste;
        }
    }
}
