/*
 * Describes one chat group row in OCTOPOD_CHAT_GROUPS: who created it and when, the project, form
 * type and record it belongs to, its name, and its member user IDs held together in one string.
 * DbMap makes GroupID the identity key and sets lengths for the two string columns, while the int
 * and date columns get no map entry. GroupID has the same name as the GroupID property on
 * OctopodChats and OctopodChatUserState.
 */
namespace Tellera.Manager.Service.Models.Designer
{
    using System;
    using System.Collections.Generic;
    using TELLERA.Repository.Attributes;
    using System.Runtime.Serialization;
    using TELLERA.Repository.DbMapping;

    /// <summary>
    /// - OCTOPOD_CHAT_GROUPS Tablosu ile ilişkili Orm Nesnesi.
    /// </summary>
    [TableProperty(Name = "OCTOPOD_CHAT_GROUPS", IsDbCreate = true)]

    public class OctopodChatsGroups
    {
        /// <summary>
        /// Db Map Tanımlaması
        /// </summary>
        private static IList<MapList> DbMap()
        {
            DbMapping<OctopodChatsGroups> maps = new DbMapping<OctopodChatsGroups>();
            // GroupName is limited to 500, while UsersID gets -1, the value used elsewhere for
            // MailContent and the SQL query columns.
            maps.AddDbMap(p => p.GroupID, new MapList { IsPrimaryKey = true, IsDbNull = true, IsIdentity = true })
                .AddDbMap(p => p.GroupName, new MapList { Length = 500 })
                .AddDbMap(p => p.UsersID, new MapList { Length = -1 })
                ;

            return maps.liste;
        }

        /// <summary>
        /// Reads 0 on a new instance until assigned; the DbMap entry marks this column with
        /// IsIdentity.
        /// </summary>
        private int _groupId;



        /// <summary>
        /// Grup ID
        /// </summary>
        [PrimaryKey]
        [DataMember]
        public int GroupID
        {
            get { return _groupId; }
            set { _groupId = value; }
        }


        private DateTime _createDate;

        /// <summary>
        /// Oluşturma Tarih/Saat
        /// </summary>
        [DataMember]
        public DateTime CreateDate
        {
            get { return _createDate; }
            set { _createDate = value; }
        }


        private int _createUserId;

        /// <summary>
        /// Grubu Oluşturan Kullanıcı ID
        /// </summary>
        [DataMember]
        public int CreateUserID
        {
            get { return _createUserId; }
            set { _createUserId = value; }
        }

        private int _projectId;

        /// <summary>
        /// Proje ID
        /// </summary>
        [DataMember]
        public int ProjectID
        {
            get { return _projectId; }
            set { _projectId = value; }
        }


        private int _formTypeId;

        /// <summary>
        /// Form Tip ID
        /// </summary>
        [DataMember]
        public int FormTypeID
        {
            get { return _formTypeId; }
            set { _formTypeId = value; }
        }


        private int _recordId;

        /// <summary>
        /// İlgili Kart ID
        /// </summary>
        [DataMember]
        public int RecordID
        {
            get { return _recordId; }
            set { _recordId = value; }
        }

        private string _groupName;

        /// <summary>
        /// Grup Adı
        /// </summary>
        [DataMember]
        public string GroupName
        {
            get { return _groupName; }
            set { _groupName = value; }
        }

        /// <summary>
        /// All member IDs share this one string, so adding or removing a member means rewriting the
        /// whole value; this class does not parse its contents.
        /// </summary>
        private string _usersId;

        /// <summary>
        /// Gruba Dahil Kullanıcı ID'leri
        /// </summary>
        [DataMember]
        public string UsersID
        {
            get { return _usersId; }
            set { _usersId = value; }
        }
    }
}
