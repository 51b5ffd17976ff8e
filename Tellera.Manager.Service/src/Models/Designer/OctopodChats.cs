/*
 * Declares two classes that both name the OCTOPOD_CHATS table. OctopodChats is the full row: its
 * TableProperty sets IsDbCreate to true, its DbMap makes ChatID the identity key and sets lengths
 * for Message and MessageData, and it carries GroupID and the binary MessageData. OctopodChatsList
 * sets IsDbCreate to false, has no DbMap and leaves out GroupID and MessageData, keeping the key,
 * date, user, sender, type, text and state columns. A change to a column the two share has to be
 * made in both classes so they keep describing the table the same way.
 */
namespace Tellera.Manager.Service.Models.Designer
{
    using System;
    using System.Collections.Generic;
    using TELLERA.Repository.Attributes;
    using System.Runtime.Serialization;
    using TELLERA.Repository.DbMapping;

    /// <summary>
    /// - OCTOPOD_CHATS Tablosu ile ilişkili Orm Nesnesi.
    /// </summary>
    [TableProperty(Name = "OCTOPOD_CHATS", IsDbCreate = false)]

    public class OctopodChatsList
    {

        /// <summary>
        /// Carries PrimaryKey like OctopodChats.ChatID, but this class has no DbMap, so no identity
        /// entry is built for it here.
        /// </summary>
        private int _chatId;



        /// <summary>
        /// Mesaj ID
        /// </summary>
        [PrimaryKey]
        [DataMember]
        public int ChatID
        {
            get { return _chatId; }
            set { _chatId = value; }
        }


        private DateTime _createDate;

        /// <summary>
        /// Mesaj Tarih/Saat
        /// </summary>
        [DataMember]
        public DateTime CreateDate
        {
            get { return _createDate; }
            set { _createDate = value; }
        }


        private int _userId;

        /// <summary>
        /// Kullanıcı ID
        /// </summary>
        [DataMember]
        public int UserID
        {
            get { return _userId; }
            set { _userId = value; }
        }


        private int _fromUserId;

        /// <summary>
        /// Gönderen Kullanıcı ID
        /// </summary>
        [DataMember]
        public int FromUserID
        {
            get { return _fromUserId; }
            set { _fromUserId = value; }
        }

        private int _messageType;

        /// <summary>
        /// Mesaj Tipi
        /// </summary>
        [DataMember]
        public int MessageType
        {
            get { return _messageType; }
            set { _messageType = value; }
        }


        private string _message;

        /// <summary>
        /// Mesaj
        /// </summary>
        [DataMember]
        public string Message
        {
            get { return _message; }
            set { _message = value; }
        }

        /// <summary>
        /// A plain int; the setter accepts values other than the two listed, with no check.
        /// </summary>
        private int _messageState;

        /// <summary>
        /// Mesaj Durum Bilgisi (0: Bekliyor,1:Okundu)
        /// </summary>
        [DataMember]
        public int MessageState
        {
            get { return _messageState; }
            set { _messageState = value; }
        }
    }

    /// <summary>
    /// IsDbCreate is true here and false on OctopodChatsList, so of the two classes naming
    /// OCTOPOD_CHATS only this one has the flag set.
    /// </summary>
    [TableProperty(Name = "OCTOPOD_CHATS", IsDbCreate = true)]

    public class OctopodChats
    {
        /// <summary>
        /// Db Map Tanımlaması
        /// </summary>
        private static IList<MapList> DbMap()
        {
            DbMapping<OctopodChats> maps = new DbMapping<OctopodChats>();
            // Only three columns get entries: ChatID as the identity key, Message limited to 500,
            // and MessageData with Length -1; the int and date columns have none.
            maps.AddDbMap(p => p.ChatID, new MapList { IsPrimaryKey = true, IsDbNull = true, IsIdentity = true })
                .AddDbMap(p => p.Message, new MapList { Length = 500 })
                .AddDbMap(p => p.MessageData, new MapList { Length = -1 })
                ;

            return maps.liste;
        }

        private int _chatId;



        /// <summary>
        /// Mesaj ID
        /// </summary>
        [PrimaryKey]
        [DataMember]
        public int ChatID
        {
            get { return _chatId; }
            set { _chatId = value; }
        }


        private DateTime _createDate;

        /// <summary>
        /// Mesaj Tarih/Saat
        /// </summary>
        [DataMember]
        public DateTime CreateDate
        {
            get { return _createDate; }
            set { _createDate = value; }
        }


        private int _userId;

        /// <summary>
        /// Kullanıcı ID
        /// </summary>
        [DataMember]
        public int UserID
        {
            get { return _userId; }
            set { _userId = value; }
        }


        private int _fromUserId;

        /// <summary>
        /// Gönderen Kullanıcı ID
        /// </summary>
        [DataMember]
        public int FromUserID
        {
            get { return _fromUserId; }
            set { _fromUserId = value; }
        }

        /// <summary>
        /// GroupID has no counterpart in OctopodChatsList and no DbMap entry; it reads 0 until
        /// assigned.
        /// </summary>
        private int _groupId;

        // Grup Id

        [DataMember]
        public int GroupID
        {
            get { return _groupId; }
            set { _groupId = value; }
        }





        private int _messageType;

        /// <summary>
        /// Mesaj Tipi
        /// </summary>
        [DataMember]
        public int MessageType
        {
            get { return _messageType; }
            set { _messageType = value; }
        }


        private string _message;

        /// <summary>
        /// Mesaj
        /// </summary>
        [DataMember]
        public string Message
        {
            get { return _message; }
            set { _message = value; }
        }

        /// <summary>
        /// Binary content that is null until assigned; its map entry uses the same -1 Length as the
        /// long text columns in the other models.
        /// </summary>
        private byte[] _messageData;

        /// <summary>
        /// Mesaj Veri
        /// </summary>
        [DataMember]
        public byte[] MessageData
        {
            get { return _messageData; }
            set { _messageData = value; }
        }



        /// <summary>
        /// Same state codes as OctopodChatsList.MessageState, and likewise not checked by the
        /// setter.
        /// </summary>
        private int _messageState;

        /// <summary>
        /// Mesaj Durum Bilgisi (0: Bekliyor,1:Okundu)
        /// </summary>
        [DataMember]
        public int MessageState
        {
            get { return _messageState; }
            set { _messageState = value; }
        }
    }
}
