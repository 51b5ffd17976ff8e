/*
 * Represents one integration entry bound to the OCTOPOD_INTEGRATIONS table, with IsDbCreate set.
 * It names the form, project form and database it refers to, plus an optional document, data
 * source and project. It also carries a binary payload and a list of detail records. DbMap
 * registers column settings through chained AddDbMap calls and returns the accumulated liste.
 */
using System;
using System.Collections.Generic;
using System.Web;
using TELLERA.Repository.Attributes;
using System.Runtime.Serialization;
using TELLERA.Repository.DbMapping;

namespace Tellera.Manager.Service.Models.Designer
{
    [DataContract,Serializable, TableProperty(Name = "OCTOPOD_INTEGRATIONS",IsDbCreate =true)]
    public class OctopusIntegration
    {
        [DataMember, PrimaryKey]
        public int IntegrationID
        {
            get; set;
        }
        [DataMember]
        public string IntegrationName
        {
            get; set;
        }

        [DataMember]
        public int IntegrationType
        {
            get;set;
        }
        /// <summary>
        /// IntegrationDocumentID, IntegrationDataSourceID and IntegrationProjectID are nullable, so
        /// each can stay null, while IntegrationID and IntegrationType fall back to 0.
        /// </summary>
        [DataMember]
        public int? IntegrationDocumentID
        {
            get;set;
        }
        [DataMember]
        public string IntegrationDBName
        {
            get; set;
        }
        [DataMember]
        public int? IntegrationDataSourceID
        {
            get; set;
        }
        [DataMember]
        public int? IntegrationProjectID
        {
            get; set;
        }
        [DataMember]
        public string IntegrationFormName
        {
            get; set;
        }

        [DataMember]
        public string IntegrationProjectFormName
        {
            get;set;
        }

        /// <summary>
        /// IntegrationData is free-form bytes; its DbMap entry uses Length -1 instead of the 250
        /// given to the text columns.
        /// </summary>
        [DataMember]
        public byte[] IntegrationData
        {
            get;set;
        }

        /// <summary>
        /// Details has no initializer, so it stays null until it is assigned, and callers must
        /// check for null before iterating it.
        /// </summary>
        [DataMember,VisibleFalse]
        public List<OctopusIntegrationDetail> Details
        {
            get; set;
        }

        /// <summary>
        /// Makes IntegrationID the identity primary key, with IsDbNull set, and caps the four
        /// string columns at 250. IntegrationType, the three nullable ids and Details get no entry.
        /// </summary>
        private static IList<MapList> DbMap()
        {
            DbMapping<OctopusIntegration> dbMap = new DbMapping<OctopusIntegration>();
            dbMap.AddDbMap(p => p.IntegrationID, new MapList { IsPrimaryKey = true, IsDbNull = true, IsIdentity = true })
                .AddDbMap(p => p.IntegrationName, new MapList { Length = 250 })             
                .AddDbMap(p => p.IntegrationFormName, new MapList { Length = 250 })
                .AddDbMap(p => p.IntegrationProjectFormName, new MapList { Length = 250 })             
                .AddDbMap(p => p.IntegrationDBName, new MapList { Length = 250 })                 
                .AddDbMap(p => p.IntegrationData, new MapList { Length = -1 });
            return dbMap.liste;
        }
    }
}
