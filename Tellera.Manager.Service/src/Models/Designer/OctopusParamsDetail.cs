/*
 * Defines the contents of the OCTOPOD_PARAMS table. OctopusParams holds the row: its key, a binary
 * payload, a system stop flag with a message and a start and end date, and a nested
 * OctopusParamsDetail. The detail holds a customer ID, project, form and user counts, an external
 * IP, a MAC address and a test flag. The detail type has no table attribute and appears here only
 * as the Detail member of OctopusParams. DbMap lists column options for the row.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using TELLERA.Repository.Attributes;
using TELLERA.Repository.DbMapping;

namespace Tellera.Manager.Service.Models.Designer
{
    [Serializable]
    [DataContract]
    public class OctopusParamsDetail
    {
        private int _customerId;
        private int _projectCount;
        private int _formCount;
        private int _userCount;
        private string _externalIp;
        private string _macAdres;
        private bool _testDb;

        [DataMember]
        public int CustomerID { get { return _customerId; } set { _customerId = value; } }

        /// <summary>
        /// Every member after CustomerID carries VisibleFalse, and CustomerID is the only one left
        /// without it.
        /// </summary>
        [DataMember]
        [VisibleFalse]
        public int ProjectCount { get { return _projectCount; } set { _projectCount = value; } }

        [DataMember]
        [VisibleFalse]
        public int FormCount { get { return _formCount; } set { _formCount = value; } }

        [DataMember]
        [VisibleFalse]
        public int UserCount { get { return _userCount; } set { _userCount = value; } }

        [DataMember]
        [VisibleFalse]
        public string ExternalIP { get { return _externalIp; } set { _externalIp = value; } }

        [DataMember]
        [VisibleFalse]
        public string MacAdress { get { return _macAdres; } set { _macAdres = value; } }

        [DataMember]
        [VisibleFalse]
        public bool TestDb { get { return _testDb; } set { _testDb = value; } }
    }

    [Serializable]
    [DataContract]
    [TableProperty(Name = "OCTOPOD_PARAMS", IsDbCreate = true)]
    public class OctopusParams
    {
        private int _paramId;
        private byte[] _paramData;
        private bool _systemStop;
        private string _systemStopMessage;
        private DateTime _systemStopStartDate;
        private DateTime _systemStopEndDate;
        /// <summary>
        /// Detail is null until assigned. As a DataMember, it is serialized as a nested contract
        /// together with the row.
        /// </summary>
        private OctopusParamsDetail _detail;

        [DataMember]
        [PrimaryKey]
        public int ParamID { get { return _paramId; } set { _paramId = value; } }

        [DataMember]
        public byte[] ParamData { get { return _paramData; } set { _paramData = value; } }

        [DataMember]
        public bool SystemStop { get { return _systemStop; } set { _systemStop = value; } }

        [DataMember]
        public string SystemStopMessage { get { return _systemStopMessage; } set { _systemStopMessage = value; } }

        /// <summary>
        /// The stop dates are non-nullable, so an unset stop window reads DateTime.MinValue for
        /// both start and end.
        /// </summary>
        [DataMember]
        public DateTime SystemStopStartDate { get { return _systemStopStartDate; } set { _systemStopStartDate = value; } }

        [DataMember]
        public DateTime SystemStopEndDate { get { return _systemStopEndDate; } set { _systemStopEndDate = value; } }

        [DataMember]
        [VisibleFalse]
        public OctopusParamsDetail Detail { get { return _detail; } set { _detail = value; } }

        /// <summary>
        /// ParamID gets the primary key and identity flags, ParamData gets Length -1 and
        /// SystemStopMessage gets Length 500. Detail, SystemStop and the dates get no entry here.
        /// </summary>
        private static IList<MapList> DbMap()
        {
            var dbMap = new DbMapping<OctopusParams>();
            dbMap.AddDbMap(p => p.ParamID, new MapList { IsPrimaryKey = true, IsDbNull = true, IsIdentity = true })
                .AddDbMap(p => p.ParamData, new MapList { Length = -1 })
                .AddDbMap(p => p.SystemStopMessage, new MapList { Length = 500 });
            return dbMap.liste;
        }
    }
}
