/*
 * Maps the OCTOPOD_INFORMATION table as four plain properties plus a DbMap method that describes
 * column settings. Only InfoID gets an explicit mapping; the other three properties get no MapList
 * entry.
 */
using TELLERA.Repository;
using TELLERA.Repository.Attributes;
using TELLERA.Repository.DbMapping;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Tellera.Manager.Service.Models.Designer
{
    [TableProperty(Name = "OCTOPOD_INFORMATION", IsDbCreate = true)]
    public class OctopodInformation
    {

        private int infoID;
        private DateTime infoDateTime;
        /// <summary>
        /// InfoProsesID and InfoProsesType are plain ints with no mapping of their own, so both
        /// start at 0 when unset.
        /// </summary>
        private int infoProsesID;
        private int infoProsesType;


        [PrimaryKey]
        [DataMember]
        public int InfoID
        {
            get
            {
                return this.infoID;
            }
            set
            {
                this.infoID = value;
            }
        }
        [DataMember]
        public DateTime InfoDateTime
        {
            get
            {
                return this.infoDateTime;
            }
            set
            {
                this.infoDateTime = value;
            }
        }
        [DataMember]
        public int InfoProsesID
        {
            get
            {
                return this.infoProsesID;
            }
            set
            {
                this.infoProsesID = value;
            }
        }
        [DataMember]
        public int InfoProsesType
        {
            get
            {
                return this.infoProsesType;
            }
            set
            {
                this.infoProsesType = value;
            }
        }



        /// <summary>
        /// Builds the mapping by registering InfoID as identity primary key with IsDbNull set, then
        /// returns the mapping object's liste once that single AddDbMap call has run.
        /// </summary>
        static IList<MapList> DbMap()
        {
            DbMapping<OctopodInformation> db = new DbMapping<OctopodInformation>();

            db.AddDbMap(p => p.InfoID, new MapList() { IsPrimaryKey = true, IsDbNull = true, IsIdentity = true });

            return db.liste;
        }
    }
}
