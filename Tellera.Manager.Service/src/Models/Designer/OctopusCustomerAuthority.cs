/*
 * A serializable record of one flag and three int counts, all false or 0 until set, with no checks
 * tying the counts to the flag or to each other.
 */
using System;
using System.Runtime.Serialization;

namespace Tellera.Manager.Service.Models.Designer
{
    /// <summary>
    /// Bir müşteri yapabileceği ve  yapamayacağı işlemlerin listesi
    /// </summary>
    [Serializable]
    [DataContract]
    public class OctopusCustomerAuthority
    {
        [DataMember]
        public bool Admin { get; set; }

        [DataMember]
        public int ActiveProject { get; set; }

        [DataMember]
        public int ProjectFormCount { get; set; }

        [DataMember]
        public int ActiveUserCount { get; set; }
    }
}
