/*
 * Holds one user's chat status: online flag, active chat, unread message count, group and full
 * name. Unlike the other models it has no table, serialization or mapping attributes and no DbMap,
 * so it is a plain object of get/set properties over private fields.
 */
namespace Tellera.Manager.Service.Models.Designer
{
    public  class OctopodChatUserState
    {
        private int _userId;

        /// <summary>
        /// Kulllanıcı ID
        /// </summary>
        public int UserID
        {
            get { return _userId; }
            set { _userId = value; }
        }

        private bool _userOnline;



        /// <summary>
        /// Kullanıcı Aktif Mi
        /// </summary>
        public bool UserOnline
        {
            get { return _userOnline; }
            set { _userOnline = value; }
        }

        /// <summary>
        /// A plain int with no listed codes; it reads 0 until set.
        /// </summary>
        private int _userChatState;

        /// <summary>
        /// Aktif Sohbet
        /// </summary>
        public int UserChatState
        {
            get { return _userChatState; }
            set { _userChatState = value; }
        }

        private int _messageCount;

        /// <summary>
        /// Okunmamış Mesaj Sayısı
        /// </summary>
        public int MessageCount
        {
            get { return _messageCount; }
            set { _messageCount = value; }
        }

        private int _groupId;

        /// <summary>
        /// Grup Id
        /// </summary>
        public int GroupID
        {
            get { return _groupId; }
            set { _groupId = value; }
        }

        /// <summary>
        /// The only backing field whose name differs from its property, UserFullName.
        /// </summary>
        private string _fullName;

        /// <summary>
        /// Kullanıcı tam adı
        /// </summary>
        public string UserFullName
        {
            get { return _fullName; }
            set { _fullName = value; }
        }
    }
}
