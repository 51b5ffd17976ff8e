/*
 * Holds one row of OCTOPOD_CUSTOMERS_PROJECTS_BACKUP: a project record tied to a customer, with
 * create and update stamps, the prior project ID, a name, two binary payloads, a version number
 * and an active flag. Each property only forwards to its private field. The class is both
 * Serializable and a DataContract. Binary serialization works on the private fields, and
 * DataContractSerializer works on the DataMember properties, so renaming either a field or a
 * property can change a stored form.
 */
using System;
using System.Runtime.Serialization;
using TELLERA.Repository.Attributes;
namespace Tellera.Manager.Service.Models.Designer
{
    [Serializable]
    [TableProperty(Name = "OCTOPOD_CUSTOMERS_PROJECTS_BACKUP", IsDbCreate = false)]
    [DataContract]
    public class OctopusCustomersProjectBackup
    {
        private int _projectId;
        private DateTime _createDate;
        private int _createUser;
        private DateTime _updateDate;
        private int _updateUser;
        private int _customerId;
        private int _projectIdOld;
        private string _projectName;
        private byte[] _projectData;
        private byte[] _projectWorkFlow;
        private int _versiyon;
        private bool _active;

        [DataMember] [PrimaryKey] public int ProjectID
        {
            get { return _projectId; }
            set { _projectId = value; }
        }

        /// <summary>
        /// CreateDate and CreateUser carry NotUpdate, but the UpdateDate and UpdateUser pair does
        /// not.
        /// </summary>
        [DataMember]
        [NotUpdate]
        public DateTime CreateDate
        {
            get { return _createDate; }
            set { _createDate = value; }
        }

        [DataMember]
        [NotUpdate]
        public int CreateUser
        {
            get { return _createUser; }
            set { _createUser = value; }
        }

        [DataMember]
        public DateTime UpdateDate
        {
            get { return _updateDate; }
            set { _updateDate = value; }
        }

        [DataMember]
        public int UpdateUser
        {
            get { return _updateUser; }
            set { _updateUser = value; }
        }

        /// <summary>
        /// CustomerID is the one member this class has beyond OctopusProjectBackup, whose other
        /// members match it one for one.
        /// </summary>
        [DataMember]
        public int CustomerID
        {
            get { return _customerId; }
            set { _customerId = value; }
        }

        [DataMember]
        public int ProjectIDOld
        {
            get { return _projectIdOld; }
            set { _projectIdOld = value; }
        }

        [DataMember]
        public string ProjectName
        {
            get { return _projectName; }
            set { _projectName = value; }
        }

        [DataMember]
        public byte[] ProjectData
        {
            get { return _projectData; }
            set { _projectData = value; }
        }

        [DataMember]
        public byte[] ProjectWorkFlow
        {
            get { return _projectWorkFlow; }
            set { _projectWorkFlow = value; }
        }

        [DataMember]
        public int Versiyon
        {
            get { return _versiyon; }
            set { _versiyon = value; }
        }

        [DataMember]
        public bool Active
        {
            get { return _active; }
            set { _active = value; }
        }
    }
}
