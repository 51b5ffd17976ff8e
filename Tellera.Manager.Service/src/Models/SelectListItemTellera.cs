/*
 * Data contract for one selectable option, pairing display Text with a Value string.
 */
using System.Runtime.Serialization;

namespace Tellera.Manager.Service.Models
{
    [DataContract]
    public class SelectListItemTellera
    {
        [DataMember]
        public string Text { get; set; }
        [DataMember]
        public string Value { get; set; }
    }
}
