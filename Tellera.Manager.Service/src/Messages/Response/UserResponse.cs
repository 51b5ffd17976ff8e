/*
 * Holds the reply for user-related service calls as a data contract that derives from
 * BaseResponse. It pairs single-item properties such as FormTypes and WebApi with list properties
 * such as OctopusFormTypeses and WebApis, and nothing shown says which one a given call fills.
 * Every property is a DataMember.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using Tellera.Manager.Service.Base;
using Tellera.Manager.Service.Models.Designer;

namespace Tellera.Manager.Service.Messages.Response
{
    /// <summary>
    /// Only DataMember-marked properties cross the wire. Their names form the contract, because no
    /// Name overrides are given, so renaming a property breaks clients.
    /// </summary>
    [DataContract]
    public class UserResponse : BaseResponse
    {

        /// <summary>
        /// Unfilled reference members, lists included, serialize as null, not as empty collections.
        /// Readers should check for null before iterating.
        /// </summary>
        [DataMember]
        public IList<OctopusClientUsers> UserList { get; set; }


        [DataMember]
        public IList<OctopusClientUsersList> ActiveUserList { get; set; }

        [DataMember]
        public OctopusClientUsers Users { get; set; }

        [DataMember]
        public OctopodViews Views { get; set; }

        [DataMember]
        public IList<OctopusWorkFlows> WorkFlowses { get; set; }

        [DataMember]
        public IList<OctopusFormTypes> OctopusFormTypeses { get; set; }

        [DataMember]
        public IList<OctopodWebApi> WebApis { get; set; }

        [DataMember]
        public OctopusFormTypes FormTypes { get; set; }

        [DataMember]
        public OctopodWebApi WebApi { get; set; }

        [DataMember]
        public IList<OctopusIntegration> OctopusIntegrations { get; set; }

        [DataMember]
        public OctopusIntegration OctopusIntegration { get; set; }

        [DataMember]
        public IList<TableColumnList> TableColumnLists { get; set; }

        [DataMember]
        public IList<OctopusIntegrationDetail> OctopusIntegrationDetails { get; set; }


        [DataMember]
        public IList<OctopusServiceLogs> ServicesLogs { get; set; }

        /// <summary>
        /// AuthTicket and Version are plain strings with no format enforced here.
        /// </summary>
        [DataMember]
        public string AuthTicket { get; set; }

        [DataMember]
        public string Version { get; set; }

        [DataMember]
        public OctopusParams OctopusParams { get; set; }

        [DataMember]
        public OctopusWorkFlows WorkFlow { get; set; }

        /// <summary>
        /// The chat properties come in list and single-item forms, OctopodChatList beside
        /// OctopodChatItem, and the same holds for the groups.
        /// </summary>
        [DataMember]
        public IList<OctopodChatsList> OctopodChatList { get; set; }

        [DataMember]
        public OctopodChats OctopodChatItem { get; set; }

        [DataMember]
        public IList<OctopodChatUserState> OctopodChatStates { get; set; }

        [DataMember]
        public IList<OctopodChatsGroups> OctopodChatGroupList { get; set; }

        /// <summary>
        /// Any property added below this one also needs DataMember to be serialized.
        /// </summary>
        [DataMember]
        public OctopodChatsGroups OctopodChatGroup { get; set; }
    }
}
