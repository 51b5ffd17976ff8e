/*
 * Data contract describing one file by name, extension, integer size and a boolean flag.
 */
using System.Runtime.Serialization;

namespace Tellera.Manager.Service.Models
{
    [DataContract]
    public class FileList
    {
        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public string Extension { get; set; }

        [DataMember]
        public int Size { get; set; }

        [DataMember]
        public bool FirmaPersoneli { get; set; }
    }
}
