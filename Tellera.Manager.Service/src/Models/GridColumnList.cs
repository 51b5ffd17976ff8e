/*
 * Data contract for one grid column: its name, title and type, all as strings.
 */
using System.Runtime.Serialization;

namespace Tellera.Manager.Service.Models
{
    [DataContract]
    public class GridColumnList
    {
        [DataMember]
        public string ColName { get; set; }
        [DataMember]
        public string ColTitle { get; set; }
        [DataMember]
        public string ColType { get; set; }
    }
}
