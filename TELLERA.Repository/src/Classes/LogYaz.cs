/*
 * Writes an error message as a HataGunluguRpt row stamped with the current time and the service
 * "Repository", through a new Repository opened on the given connection string.
 */
using System;

namespace TELLERA.Repository.Classes
{
    public static class LogYaz
    {
        public static void Yaz(string mesaj, string connection)
        {
            var log = new HataGunluguRpt
                          {
                              TarihSaat = DateTime.Now,
                              Service = "Repository",
                              HataMesaji = mesaj
                          };             
            try
            {
                new Repository<HataGunluguRpt>(connection, DbProvider.ProviderType.SqlClient).Save(log, true, false, "");
            }
            catch 
            {}
        }
    }
}
