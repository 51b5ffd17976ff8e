/*
 * Returns the results of a designer call as a data contract extending BaseResponse; each list
 * member stays null in the message unless the service sets it, so readers must check before
 * iterating.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using Tellera.Manager.Service.Base;
using Tellera.Manager.Service.Models.Designer;

namespace Tellera.Manager.Service.Messages.Response
{
    [DataContract]
    public class DesignerResponse : BaseResponse
    {
        [DataMember]
        public OctopusProject Project { get; set; }
        [DataMember]
        public IList<OctopusMailLogs> MailLogses { get; set; }
        [DataMember]
        public IList<OctopusProjectList> OctopusProjectLists { get; set; }
        [DataMember]
        public IList<OctopusWorkFlowList> WorkFlowLists { get; set; }
    }
}
