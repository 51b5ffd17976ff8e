/*
 * Row type for the HATA_GUNLUGU table, whose TableProperty has IsDbCreate set. It holds the
 * primary key LID, a timestamp, a nullable KullaniciID, CihazID, Service and HataMesaji. LogYaz
 * fills one of these to record an error message through Repository. KullaniciAdi and CihazAdi
 * carry Select_Only, unlike the other properties.
 */
using System;
using TELLERA.Repository.Attributes;

namespace TELLERA.Repository.Classes
{
	[TableProperty(Name = "HATA_GUNLUGU", IsDbCreate = true)]
	public  class HataGunluguRpt
	{
        private int lid;
        private System.DateTime tarihSaat;
        /// <summary>
        /// Nullable, so a row can exist without a KullaniciID; LogYaz leaves it null.
        /// </summary>
        private Nullable<int> kullaniciID;
        private int cihazID;
        private string service;
        private string hataMesaji;
        private string kullaniciAdi;
        private string cihazAdi;

        /// <summary>
        /// LogYaz never assigns LID, so it is 0 on the object passed to Save.
        /// </summary>
        [PrimaryKey]
        public int LID
        {
            get { return this.lid; }
            set { this.lid = value; }
        }

	    public DateTime TarihSaat
	    {
		    get { return tarihSaat; }
		    set { tarihSaat = value; }
	    }

        public Nullable<int> KullaniciID
        {
            get { return this.kullaniciID; }
            set { this.kullaniciID = value; }
        }

        public int CihazID
        {
            get { return this.cihazID; }
            set { this.cihazID = value; }
        }

        public string Service
        {
            get { return this.service; }
            set { this.service = value; }
        }

        public string HataMesaji
        {
            get { return this.hataMesaji; }
            set { this.hataMesaji = value; }
        }
        [Select_Only]
        public string KullaniciAdi
        {
            get { return this.kullaniciAdi; }
            set { this.kullaniciAdi = value; }
        }
        [Select_Only]
        public string CihazAdi
        {
            get { return this.cihazAdi; }
            set { this.cihazAdi = value; }
        }
	}
}
