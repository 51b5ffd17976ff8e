/*
 * Describes one row of the OCTOPOD_MAIL_LOGS table, which holds a project and form reference,
 * master and detail ids, a mail text, a boolean result and an error text. The repository library
 * reads the table attributes on the class and the column settings that DbMap returns.
 */
using TELLERA.Repository.Attributes;
using TELLERA.Repository.DbMapping;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Tellera.Manager.Service.Models.Designer
{
    [DataContract]
    [TELLERA.Repository.Attributes.TableProperty(Name = "OCTOPOD_MAIL_LOGS", IsDbCreate = true)]
    public class OctopusMailLogs
    {
        [DataMember]
        [TELLERA.Repository.Attributes.PrimaryKey]
        public int LID { get; set; }
        [DataMember]
        public DateTime CreateDate { get; set; }
        [DataMember]
        public int ProjectID { get; set; }
        [DataMember]
        public string FormName { get; set; }
        [DataMember]
        public int MasterID { get; set; }
        [DataMember]
        public int DetailID { get; set; }
        [DataMember]
        public string Mails { get; set; }
        [DataMember]
        public bool Result { get; set; }
        [DataMember]
        public string Error { get; set; }

        /// <summary>
        /// Builds the column settings: LID is an identity primary key, FormName is capped at 250,
        /// and Mails and Error both get length -1. Properties not listed here get no extra setting
        /// from this method.
        /// </summary>
        static IList<MapList> DbMap()
        {
            TELLERA.Repository.DbMapping.DbMapping<OctopusMailLogs> db = new DbMapping<OctopusMailLogs>();
            db
                .AddDbMap(p => p.LID, new MapList() { IsPrimaryKey = true, IsDbNull = true, IsIdentity = true })
                .AddDbMap(p => p.FormName, new MapList() { Length = 250 })
                .AddDbMap(p => p.Mails, new MapList() { Length = -1 })
                .AddDbMap(p => p.Error, new MapList() { Length = -1 });
            return db.liste;
        }
    }

}
