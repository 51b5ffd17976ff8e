/*
 * Describes a form type row bound to the OCTOPOD_FORM_TYPES table, with IsDbCreate set on the
 * table attribute. A private DbMap method lists column settings through the repository's DbMapping
 * helper. It chains AddDbMap calls, one for each configured column, and returns the accumulated
 * liste.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Runtime.Serialization;
using TELLERA.Repository.DbMapping;
using TELLERA.Repository.Attributes;

namespace Tellera.Manager.Service.Models.Designer
{
    [TableProperty(Name = "OCTOPOD_FORM_TYPES",IsDbCreate =true)]
    public class OctopusFormTypes
    {
        [DataMember, PrimaryKey]
        public int FormTypeID
        {
            get; set;
        }
        /// <summary>
        /// CreateDate and UpdateDate are non-nullable, so an instance that is never given dates
        /// carries DateTime.MinValue in both.
        /// </summary>
        [DataMember]
        public DateTime CreateDate
        {
            get; set;
        }
        [DataMember]
        public DateTime UpdateDate
        {
            get; set;
        }
        [DataMember]
        public int CustomerID
        {
            get; set;
        }    
        
        /// <summary>
        /// ProjectID is nullable and can be left null, whereas CustomerID reads 0 when it is unset.
        /// </summary>
        [DataMember]
        public int? ProjectID
        {
            get; set;
        }
        [DataMember]
        public string FormName
        {
            get; set;
        }
        [DataMember]
        public string FormType
        {
            get; set;
        }
        [DataMember]
        public string FormTableName
        {
            get; set;
        }

     
        /// <summary>
        /// Marks FormTypeID as the identity primary key, with IsDbNull set, and caps FormName,
        /// FormType and FormTableName at 500. CreateDate, UpdateDate, CustomerID and ProjectID get
        /// no map entry here.
        /// </summary>
        private static IList<MapList> DbMap()
        {
            DbMapping<OctopusFormTypes> dbMap = new DbMapping<OctopusFormTypes>();
            dbMap.AddDbMap(p => p.FormTypeID, new MapList { IsPrimaryKey = true, IsDbNull = true, IsIdentity = true })
                .AddDbMap(p => p.FormName, new MapList { Length = 500 })
                .AddDbMap(p => p.FormType, new MapList { Length = 500 })
                 .AddDbMap(p => p.FormTableName, new MapList { Length = 500 });      
            return dbMap.liste;
        }

    }
}
