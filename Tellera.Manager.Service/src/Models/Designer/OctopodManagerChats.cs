/*
 * Defines three row types over two chat tables. OctopodManagerChats is the full
 * OCTOPOD_MANAGER_CHATS row, with a DbMap that makes ChatID an identity key and sizes Message and
 * MessageData. OctopodManagerChatsGroups maps OCTOPOD_MANAGER_CHAT_GROUPS the same way.
 * OctopodManagerChatsList names the same OCTOPOD_MANAGER_CHATS table with IsDbCreate false and
 * leaves out GroupID and MessageData, so it covers a narrower set of the chat columns. The chat
 * row and the group row both carry an int GroupID, which is the key of the group row.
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
    /// IsDbCreate is true here and false on OctopodManagerChatsList, which names the same table.
    /// Keep the two table names in step when changing either, or the list type will point at a
    /// different table.
    /// </summary>
    [TableProperty(Name = "OCTOPOD_MANAGER_CHATS", IsDbCreate = true)]
    public class OctopodManagerChats
    {

        private int chatID;
        private DateTime createDate;
        private int userID;
        private int fromUserID;
        /// <summary>
        /// Nothing in this class ties it to a group row; it is a bare int that is 0 when unset.
        /// </summary>
        private int groupID;

        /// <summary>
        /// MessageType and MessageState are plain ints with no mapping entry and no range check
        /// here.
        /// </summary>
        private int messageType;
        private string message;
        /// <summary>
        /// Byte payload kept beside the text message. OctopodManagerChatsList has no such field, so
        /// rows held in that type carry no binary data.
        /// </summary>
        private byte[] messageData;
        private int messageState;

        [PrimaryKey]
        [DataMember]
        public int ChatID
        {
            get
            {
                return this.chatID;
            }
            set
            {
                this.chatID = value;
            }
        }
        [DataMember]
        public DateTime CreateDate
        {
            get
            {
                return this.createDate;
            }
            set
            {
                this.createDate = value;
            }
        }
        [DataMember]
        public int UserID
        {
            get
            {
                return this.userID;
            }
            set
            {
                this.userID = value;
            }
        }
        [DataMember]
        public int FromUserID
        {
            get
            {
                return this.fromUserID;
            }
            set
            {
                this.fromUserID = value;
            }
        }
        [DataMember]
        public int GroupID
        {
            get
            {
                return this.groupID;
            }
            set
            {
                this.groupID = value;
            }
        }
        [DataMember]
        public int MessageType
        {
            get
            {
                return this.messageType;
            }
            set
            {
                this.messageType = value;
            }
        }
        [DataMember]
        public string Message
        {
            get
            {
                return this.message;
            }
            set
            {
                this.message = value;
            }
        }
        [DataMember]
        public byte[] MessageData
        {
            get
            {
                return this.messageData;
            }
            set
            {
                this.messageData = value;
            }
        }
        [DataMember]
        public int MessageState
        {
            get
            {
                return this.messageState;
            }
            set
            {
                this.messageState = value;
            }
        }

        /// <summary>
        /// Sqlde Gerçekleştirilecek Olan Eşleştirme
        /// </summary>
        /// <returns>List<MapList></returns>
        static IList<MapList> DbMap()
        {
            DbMapping<OctopodManagerChats> db = new DbMapping<OctopodManagerChats>();

            // ChatID is marked as the identity primary key, with IsDbNull set, as every DbMap in
            // these models does for its key.
            db.AddDbMap(p => p.ChatID, new MapList() { IsPrimaryKey = true, IsDbNull = true, IsIdentity = true });
            // Message is capped at 500 in this mapping. OctopodManagerChatsList has no DbMap, so
            // it adds no length setting for the same column.
            db.AddDbMap(p => p.Message, new MapList() { Length = 500 });
            // MessageData gets Length -1 instead of a fixed size, matching UsersID below and
            // OctopodViews.ItemData.
            db.AddDbMap(p => p.MessageData, new MapList() { Length = -1 });


            return db.liste;
        }
    }
    /// <summary>
    /// Group row for chats. GroupName and UsersID are strings, with UsersID held as one text value
    /// rather than as a list of ints.
    /// </summary>
    [TableProperty(Name = "OCTOPOD_MANAGER_CHAT_GROUPS", IsDbCreate = true)]
    public class OctopodManagerChatsGroups
    {

        private int groupID;

        private DateTime createDate;

        private int createUserID;

        private int projectID;

        /// <summary>
        /// FormTypeID and RecordID are plain ints with no mapping entry; they default to 0 when
        /// unset.
        /// </summary>
        private int formTypeID;

        private int recordID;

        private string groupName;

        /// <summary>
        /// Holds user ids as one string in whatever format callers write. DbMap gives it Length -1,
        /// rather than the 500 used for GroupName.
        /// </summary>
        private string usersID;

        /// <summary>
        /// Sql'deki Karşılığı Int veri tipindedir
        /// </summary>
        [PrimaryKey]
        [DataMember]
        public int GroupID
        {
            get
            {
                return this.groupID;
            }
            set
            {
                this.groupID = value;
            }
        }
        /// <summary>
        /// Sql'deki Karşılığı DateTime veri tipindedir
        /// </summary>
        [DataMember]
        public DateTime CreateDate
        {
            get
            {
                return this.createDate;
            }
            set
            {
                this.createDate = value;
            }
        }
        /// <summary>
        /// Sql'deki Karşılığı Int veri tipindedir
        /// </summary>
        [DataMember]
        public int CreateUserID
        {
            get
            {
                return this.createUserID;
            }
            set
            {
                this.createUserID = value;
            }
        }
        /// <summary>
        /// Sql'deki Karşılığı Int veri tipindedir
        /// </summary>
        [DataMember]
        public int ProjectID
        {
            get
            {
                return this.projectID;
            }
            set
            {
                this.projectID = value;
            }
        }
        /// <summary>
        /// Sql'deki Karşılığı Int veri tipindedir
        /// </summary>
        [DataMember]
        public int FormTypeID
        {
            get
            {
                return this.formTypeID;
            }
            set
            {
                this.formTypeID = value;
            }
        }
        /// <summary>
        /// Sql'deki Karşılığı Int veri tipindedir
        /// </summary>
        [DataMember]
        public int RecordID
        {
            get
            {
                return this.recordID;
            }
            set
            {
                this.recordID = value;
            }
        }
        /// <summary>
        /// Sql'deki Karşılığı Text veri tipindedir
        /// </summary>
        [DataMember]
        public string GroupName
        {
            get
            {
                return this.groupName;
            }
            set
            {
                this.groupName = value;
            }
        }
        /// <summary>
        /// Sql'deki Karşılığı Text veri tipindedir
        /// </summary>
        [DataMember]
        public string UsersID
        {
            get
            {
                return this.usersID;
            }
            set
            {
                this.usersID = value;
            }
        }

        /// <summary>
        /// Sqlde Gerçekleştirilecek Olan Eşleştirme
        /// </summary>
        /// <returns>List<MapList></returns>
        static IList<MapList> DbMap()
        {
            // Follows the same pattern as the chat mapping, with three AddDbMap calls. The other
            // five properties, CreateDate, CreateUserID, ProjectID, FormTypeID and RecordID, get
            // no entry.
            DbMapping<OctopodManagerChatsGroups> db = new DbMapping<OctopodManagerChatsGroups>();

            db.AddDbMap(p => p.GroupID, new MapList() { IsPrimaryKey = true, IsDbNull = true, IsIdentity = true });
            db.AddDbMap(p => p.GroupName, new MapList() { Length = 500 });
            db.AddDbMap(p => p.UsersID, new MapList() { Length = -1 });

            return db.liste;
        }
    }

    /// <summary>
    /// Because it keeps ChatID as PrimaryKey on the same table, a row of this type and one of
    /// OctopodManagerChats with the same ChatID refer to the same record. It has no DbMap, so it
    /// adds no column settings of its own.
    /// </summary>
    [TableProperty(Name = "OCTOPOD_MANAGER_CHATS", IsDbCreate = false)]
    public class OctopodManagerChatsList
    {

        private int chatID;
        private DateTime createDate;
        private int userID;
        private int fromUserID;
        private int messageType;
        private string message;
        private int messageState;

        [PrimaryKey]
        [DataMember]
        public int ChatID
        {
            get
            {
                return this.chatID;
            }
            set
            {
                this.chatID = value;
            }
        }
        [DataMember]
        public DateTime CreateDate
        {
            get
            {
                return this.createDate;
            }
            set
            {
                this.createDate = value;
            }
        }
        [DataMember]
        public int UserID
        {
            get
            {
                return this.userID;
            }
            set
            {
                this.userID = value;
            }
        }
        [DataMember]
        public int FromUserID
        {
            get
            {
                return this.fromUserID;
            }
            set
            {
                this.fromUserID = value;
            }
        }
        [DataMember]
        public int MessageType
        {
            get
            {
                return this.messageType;
            }
            set
            {
                this.messageType = value;
            }
        }
        /// <summary>
        /// Same column as OctopodManagerChats.Message, which is mapped with Length 500 there;
        /// values set here get no length check in this class.
        /// </summary>
        [DataMember]
        public string Message
        {
            get
            {
                return this.message;
            }
            set
            {
                this.message = value;
            }
        }
        [DataMember]
        public int MessageState
        {
            get
            {
                return this.messageState;
            }
            set
            {
                this.messageState = value;
            }
        }
    }
}
