/*
 * Holds a project record for the OCTOPOD_PROJECTS_BACKUP table, which has IsDbCreate set to true.
 * The record carries a key, create and update stamps, the prior project ID, a name, binary data
 * and workflow payloads, a version and an active flag. The properties are plain pass-throughs to
 * private fields, and DbMap builds a list of column options from chained AddDbMap calls. The
 * members match OctopusCustomersProjectBackup apart from CustomerID.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using TELLERA.Repository.Attributes;
using TELLERA.Repository.DbMapping;


namespace Tellera.Manager.Service.Models.Designer
{
    [Serializable]
    [TableProperty(Name = "OCTOPOD_PROJECTS_BACKUP", IsDbCreate = true)]
    [DataContract]
    public class OctopusProjectBackup
    {
        private int _projectId;
        private DateTime _createDate;
        private int _createUser;
        private DateTime _updateDate;
        private int _updateUser;
        private int _projectIdOld;
        private string _projectName;
        private byte[] _projectData;
        private byte[] _projectWorkFlow;
        private int _versiyon;
        private bool _active;

        /// <summary>
        /// ProjectID is an int, so a new object reads 0 until a key is assigned.
        /// </summary>
        [DataMember] [PrimaryKey] public int ProjectID
        {
            get { return _projectId; }
            set { _projectId = value; }
        }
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

        /// <summary>
        /// Versiyon is a plain int with no increment logic here, so the caller sets each version
        /// number.
        /// </summary>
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

        /// <summary>
        /// Each AddDbMap result takes the next call. ProjectID gets the primary key and identity
        /// flags, ProjectName gets Length 250, and ProjectData and ProjectWorkFlow get Length -1.
        /// liste then returns the collected entries.
        /// </summary>
        private static IList<MapList> DbMap()
        {
            var dbMap = new DbMapping<OctopusProject>();
            dbMap.AddDbMap(p => p.ProjectID, new MapList { IsPrimaryKey = true, IsDbNull = true, IsIdentity = true })
                .AddDbMap(p => p.ProjectName, new MapList { Length = 250 })
                .AddDbMap(p => p.ProjectData, new MapList { Length = -1 })
                .AddDbMap(p => p.ProjectWorkFlow, new MapList { Length = -1 });
            return dbMap.liste;
        }
    }
}
