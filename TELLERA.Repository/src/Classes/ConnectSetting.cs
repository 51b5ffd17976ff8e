/*
 * Plain settings holder with auto-properties only: Server, Database, Kullanici, Sifre, Winaut, two
 * integer values, a DokunmatikEkran flag, and the MikroDizini, MikroDatabase and SkinName strings.
 */
namespace TELLERA.Repository.Classes
{
    public class ConnectSetting
    {
        public string Server { get; set; }
        public string Database { get; set; }
        public string Kullanici { get; set; }
        public string Sifre { get; set; }
        public bool Winaut { get; set; }
        public int OtoUrunEkleTusu { get; set; }
        public int OtoBUrunEkleTusu { get; set; }
        public bool DokunmatikEkran { get; set; }
        public string MikroDizini { get; set; }
        public string MikroDatabase { get; set; }
        public string SkinName { get; set; }
    }
}
