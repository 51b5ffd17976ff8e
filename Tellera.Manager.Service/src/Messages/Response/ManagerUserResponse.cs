/*
 * Returns the results of manager user calls as a data contract holding user records, parameters,
 * an auth ticket string, and chat lists, groups and states. Members the service leaves unset
 * arrive null.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using Tellera.Manager.Service.Base;
using Tellera.Manager.Service.Models.Designer;

namespace Tellera.Manager.Service.Messages.Response
{
    [DataContract]
    public class ManagerUserResponse : BaseResponse
    {
        [DataMember]
        public IList<OctopusManagerUsers> UserList { get; set; }
        [DataMember]
        public OctopusManagerUsers Users { get; set; }
        [DataMember]
        public OctopusParams OctopusParams { get; set; }
        /// <summary>
        /// A plain string handed back as is; this contract neither reads nor checks it.
        /// </summary>
        [DataMember]
        public string AuthTicket { get; set; }
        [DataMember]
        public IList<OctopodManagerChatsList> OctopodManagerChatList { get; set; }
        [DataMember]
        public OctopodManagerChats OctopodManagerChatItem { get; set; }
        [DataMember]
        public IList<OctopodChatUserState> OctopodManagerChatStates { get; set; }

        [DataMember]
        public IList<OctopodManagerChatsGroups> OctopodManagerChatGroupList { get; set; }
        [DataMember]
        public OctopodManagerChatsGroups OctopodManagerChatGroup { get; set; }
    }
}
