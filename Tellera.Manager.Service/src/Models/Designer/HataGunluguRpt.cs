/*
 * Holds one error-log row for the HATA_GUNLUGU table: a time, an optional user, a device, a
 * service name and a message, plus DbMap with per-column options.
 */
using TELLERA.Repository.Attributes;
using TELLERA.Repository.DbMapping;
using System;
using System.Collections.Generic;

namespace Tellera.Manager.Service.Models.Designer
{
    /// <summary>
    /// Sistem Hata Günlügü Raporu Modeli
    /// </summary>
    [TableProperty(Name = "HATA_GUNLUGU", IsDbCreate = true)]
    public class HataGunluguRpt
    {
        [PrimaryKey]
        public int LID { get; set; }
        
        public DateTime TarihSaat { get; set; }

        /// <summary>
        /// Nullable, so a row can be stored with no user, while CihazID is a plain int that reads 0
        /// when unset.
        /// </summary>
        public Int32? KullaniciID { get; set; }

        public Int32 CihazID { get; set; }

        public String Service { get; set; }

        public String HataMesaji { get; set; }

        /// <summary>
        /// LID gets the primary key and identity flags, Service gets Length 25 and HataMesaji gets
        /// Length -1. The other columns get no entry here.
        /// </summary>
        private static IList<MapList> DbMap()
        {
            var dbMap = new DbMapping<HataGunluguRpt>();
            dbMap.AddDbMap(p => p.LID, new MapList { IsPrimaryKey = true, IsDbNull = true, IsIdentity = true })
                .AddDbMap(p => p.Service, new MapList { Length = 25 })
                .AddDbMap(p => p.HataMesaji, new MapList { Length = -1 });
            return dbMap.liste;
        }
    }
}
