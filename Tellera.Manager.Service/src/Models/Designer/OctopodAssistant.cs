/*
 * Holds one row of the OCTOPOD_ASSISTANT table: a name and type, a start and end window with a run
 * interval in seconds, mail sending settings, up to three SQL query texts, a working condition and
 * the addresses to notify on error. Column details come from two places: attributes on the class
 * and its properties (TableProperty, PrimaryKey, NotUpdate) and the MapList entries that the
 * static DbMap method builds. Because the class carries DataContract, only properties marked
 * DataMember are serialized, and every public property here is marked. Each property is a plain
 * get/set over a private backing field with no validation, so unset numbers read as 0, flags as
 * false, dates as DateTime.MinValue and strings as null.
 */
namespace Tellera.Manager.Service.Models.Designer
{
    using System;
    using System.Collections.Generic;
    using TELLERA.Repository.Attributes;
    using System.Runtime.Serialization;
    using TELLERA.Repository.DbMapping;

    /// <summary>
    /// - OCTOPOD_ASSISTANT Tablosu ile ilişkili Orm Nesnesi.
    /// </summary>
    [DataContract]
    [TableProperty(Name = "OCTOPOD_ASSISTANT", IsDbCreate = true)]
    public class OctopodAssistant
    {
        #region DbMap
        /// <summary>
        /// Builds the column map by chaining AddDbMap calls on one
        /// DbMapping&lt;OctopodAssistant&gt;, each pairing a property selector with a MapList, and
        /// returns the collected maps.liste. AssistantID is flagged as primary key and identity.
        /// Every string property gets an explicit Length: 500 for the name, subject, address and
        /// account fields, 250 for FormName and MailFiles, and -1 for MailContent, the three SQL
        /// queries and WorkingCondition. The other non-string properties, such as the dates, flags,
        /// MailPort and WorkingInterval, get no entry in this list.
        /// </summary>
        private static IList<MapList> DbMap()
        {
            DbMapping<OctopodAssistant> maps = new DbMapping<OctopodAssistant>();
            // The key entry sets IsPrimaryKey in addition to the PrimaryKey attribute on
            // AssistantID, so a change of key has to be made in both places to keep them in
            // agreement.
            maps.AddDbMap(p => p.AssistantID, new MapList { IsPrimaryKey = true, IsDbNull = true, IsIdentity = true })
                .AddDbMap(p => p.AssistantName, new MapList { Length = 500 })
                .AddDbMap(p => p.FormName, new MapList()
                {
                    Length = 250
                })
                .AddDbMap(p => p.MailSubject, new MapList() { Length = 500 })
                .AddDbMap(p => p.MailContent, new MapList { Length = -1 })
                .AddDbMap(p => p.MailFiles, new MapList { Length = 250, })
                .AddDbMap(p => p.MailFrom, new MapList { Length = 500, })
                .AddDbMap(p => p.MailTo, new MapList { Length = 500, })
                .AddDbMap(p => p.MailCc, new MapList { Length = 500, })
                .AddDbMap(p => p.MailBcc, new MapList { Length = 500, })
                .AddDbMap(p => p.MailAddress, new MapList { Length = 500, })
                .AddDbMap(p => p.MailUserName, new MapList { Length = 500, })
                .AddDbMap(p => p.MailPassword, new MapList { Length = 500, })
                .AddDbMap(p => p.MailHost, new MapList { Length = 500, })
                .AddDbMap(p => p.SqlQuery1, new MapList { Length = -1, })
                .AddDbMap(p => p.SqlQuery2, new MapList { Length = -1, })
                .AddDbMap(p => p.SqlQuery3, new MapList { Length = -1, })
                .AddDbMap(p => p.WorkingCondition, new MapList { Length = -1, })
                .AddDbMap(p => p.ErrorEmail, new MapList { Length = 500 })
                ;

            // A new column is added by appending another AddDbMap to the chain above, before the
            // closing semicolon, so it is included in the list returned here.
            return maps.liste;
        }
        #endregion

        #region Sütunlar

        /// <summary>
        /// Stays 0 on a new instance until a value is assigned; the DbMap entry marks this column
        /// with IsIdentity.
        /// </summary>
        private int _assistantId;

        /// <summary>
        /// Asistan ID
        /// </summary>
        [DataMember]
        [PrimaryKey]
        public int AssistantID
        {
            get { return _assistantId; }
            set { _assistantId = value; }
        }

        /// <summary>
        /// CreateDate and CreateUser carry NotUpdate while UpdateDate and UpdateUser do not, so
        /// only the creation pair is marked by that attribute.
        /// </summary>
        private DateTime _createDate;

        /// <summary>
        /// Kayıt Acilis Tarihi
        /// </summary>
        [DataMember]
        [NotUpdate]
        public DateTime CreateDate
        {
            get { return _createDate; }
            set { _createDate = value; }
        }

        private int _createUser;

        /// <summary>
        /// Kayıt Oluşturan Kişi ID
        /// </summary>
        [NotUpdate]
        [DataMember]
        public int CreateUser
        {
            get { return _createUser; }
            set { _createUser = value; }
        }

        private DateTime _updateDate;

        /// <summary>
        /// Güncelleme Tarihi
        /// </summary>
        [DataMember]
        public DateTime UpdateDate
        {
            get { return _updateDate; }
            set { _updateDate = value; }
        }

        private int _updateUser;

        /// <summary>
        /// Güncellemeyi Yapan Kullanıcı ID
        /// </summary>
        [DataMember]
        public int UpdateUser
        {
            get { return _updateUser; }
            set { _updateUser = value; }
        }

        private string _assistantName;

        /// <summary>
        /// Asistan Adı
        /// </summary>
        [DataMember]
        public string AssistantName
        {
            get { return _assistantName; }
            set { _assistantName = value; }
        }

        /// <summary>
        /// Stored as a plain int; the setter accepts any value, so codes other than the two listed
        /// above are not rejected here.
        /// </summary>
        private int _assistantType;

        /// <summary>
        /// Asistan Tipi 0:Mail, 1: Sql Prosedürü
        /// </summary>
        [DataMember]
        public int AssistantType
        {
            get { return _assistantType; }
            set { _assistantType = value; }
        }

        /// <summary>
        /// StartDate and EndDate are set separately, and nothing in this class checks that
        /// StartDate comes before EndDate.
        /// </summary>
        private DateTime _startDate;

        /// <summary>
        /// Başlangıç Tarih/Zaman Aralığı
        /// </summary>
        [DataMember]
        public DateTime StartDate
        {
            get { return _startDate; }
            set { _startDate = value; }
        }

        private DateTime _endDate;

        /// <summary>
        /// Bitiş Tarih/Zaman Aralığı
        /// </summary>
        [DataMember]
        public DateTime EndDate
        {
            get { return _endDate; }
            set { _endDate = value; }
        }

        /// <summary>
        /// Defaults to false, so a new instance is not in the running state until State is set to
        /// true.
        /// </summary>
        private bool _state;

        /// <summary>
        /// Asistan Çalışır Durumda
        /// </summary>
        [DataMember]
        public bool State
        {
            get { return _state; }
            set { _state = value; }
        }

        /// <summary>
        /// ProjectID has no DbMap entry and reads 0 until assigned.
        /// </summary>
        private int _projectId;

        /// <summary>
        /// Proje ID
        /// </summary>
        [DataMember]
        public int ProjectID
        {
            get { return _projectId; }
            set { _projectId = value; }
        }

        private string _formName;

        /// <summary>
        /// Form Adı
        /// </summary>
        [DataMember]
        public string FormName
        {
            get { return _formName; }
            set { _formName = value; }
        }

        private string _mailSubject;

        /// <summary>
        /// Mail Konu
        /// </summary>
        [DataMember]
        public string MailSubject
        {
            get { return _mailSubject; }
            set { _mailSubject = value; }
        }

        private string _mailContent;

        /// <summary>
        /// Mail Mesajı
        /// </summary>
        [DataMember]
        public string MailContent
        {
            get { return _mailContent; }
            set { _mailContent = value; }
        }

        /// <summary>
        /// All attachment names share this one string, which its map entry limits to 250, half the
        /// Length given to the address fields.
        /// </summary>
        private string _mailFiles;

        /// <summary>
        /// Eklenti Dosyaları
        /// </summary>
        [DataMember]
        public string MailFiles
        {
            get { return _mailFiles; }
            set { _mailFiles = value; }
        }

        private string _mailFrom;

        /// <summary>
        /// Mail Kimden
        /// </summary>
        [DataMember]
        public string MailFrom
        {
            get { return _mailFrom; }
            set { _mailFrom = value; }
        }

        private string _mailTo;

        /// <summary>
        /// Mail Kime
        /// </summary>
        [DataMember]
        public string MailTo
        {
            get { return _mailTo; }
            set { _mailTo = value; }
        }

        private string _mailCc;

        /// <summary>
        /// Mail Cc
        /// </summary>
        [DataMember]
        public string MailCc
        {
            get { return _mailCc; }
            set { _mailCc = value; }
        }

        private string _mailBcc;

        /// <summary>
        /// Mail Bcc
        /// </summary>
        [DataMember]
        public string MailBcc
        {
            get { return _mailBcc; }
            set { _mailBcc = value; }
        }

        private string _mailAddress;

        /// <summary>
        /// İletişim Adresi
        /// </summary>
        [DataMember]
        public string MailAddress
        {
            get { return _mailAddress; }
            set { _mailAddress = value; }
        }

        private string _mailUserName;

        /// <summary>
        /// Mail Gönderimi İçin Kullanıcı Adı
        /// </summary>
        [DataMember]
        public string MailUserName
        {
            get { return _mailUserName; }
            set { _mailUserName = value; }
        }

        private string _mailPassword;

        /// <summary>
        /// Mail Gönderimi İçin Şifre
        /// </summary>
        [DataMember]
        public string MailPassword
        {
            get { return _mailPassword; }
            set { _mailPassword = value; }
        }

        private string _mailHost;

        /// <summary>
        /// Mail Host
        /// </summary>
        [DataMember]
        public string MailHost
        {
            get { return _mailHost; }
            set { _mailHost = value; }
        }

        /// <summary>
        /// Reads 0 until assigned; there is no DbMap entry and no range check, so any int is
        /// accepted as a port.
        /// </summary>
        private int _mailPort;

        /// <summary>
        /// Mail Gönderimi Port
        /// </summary>
        [DataMember]
        public int MailPort
        {
            get { return _mailPort; }
            set { _mailPort = value; }
        }

        /// <summary>
        /// Defaults to false until set.
        /// </summary>
        private bool _mailSsl;

        /// <summary>
        /// Mail Ssl Tipi
        /// </summary>
        [DataMember]
        public bool MailSsl
        {
            get { return _mailSsl; }
            set { _mailSsl = value; }
        }

        /// <summary>
        /// Like AssistantType, a plain int with no check, so only the code that reads it decides
        /// how values outside 0 and 1 are handled.
        /// </summary>
        private int _mailSendingForm;

        /// <summary>
        /// Mail Gönderim Modeli  0:Aktivite Detay /1: Talepler
        /// </summary>
        [DataMember]
        public int MailSendingForm
        {
            get { return _mailSendingForm; }
            set { _mailSendingForm = value; }
        }

        /// <summary>
        /// SqlQuery1, SqlQuery2 and SqlQuery3 each get the same -1 Length as MailContent in DbMap;
        /// this class stores the text as given and does not run or check it.
        /// </summary>
        private string _sqlQuery1;

        /// <summary>
        /// Gönderim İsteğinde SQL1 Sorgusu
        /// </summary>
        [DataMember]
        public string SqlQuery1
        {
            get { return _sqlQuery1; }
            set { _sqlQuery1 = value; }
        }

        private string _sqlQuery2;

        /// <summary>
        /// Gönderim İsteğinde SQL2 Sorgusu
        /// </summary>
        [DataMember]
        public string SqlQuery2
        {
            get { return _sqlQuery2; }
            set { _sqlQuery2 = value; }
        }

        private string _sqlQuery3;

        /// <summary>
        /// Gönderim İsteğinde SQL3 Sorgusu
        /// </summary>
        [DataMember]
        public string SqlQuery3
        {
            get { return _sqlQuery3; }
            set { _sqlQuery3 = value; }
        }

        /// <summary>
        /// Mapped with Length -1 like the SQL queries; the condition is kept as text and is not
        /// evaluated in this class.
        /// </summary>
        private string _workingCondition;

        /// <summary>
        /// Çalışma Şartı
        /// </summary>
        [DataMember]
        public string WorkingCondition
        {
            get { return _workingCondition; }
            set { _workingCondition = value; }
        }

        /// <summary>
        /// Measured in seconds; the setter takes any int, including 0 or a negative value, without
        /// a check.
        /// </summary>
        private int _workingInterval;

        /// <summary>
        /// Döngü Çalışma Zaman Aralığı (Saniye)
        /// </summary>
        [DataMember]
        public int WorkingInterval
        {
            get { return _workingInterval; }
            set { _workingInterval = value; }
        }

        /// <summary>
        /// Defaults to false, so a new instance has this option off until it is set.
        /// </summary>
        private bool _saveAfterRunAction;

        /// <summary>
        /// Çalıştırma Kaydı Atılsın Mı
        /// </summary>
        [DataMember]
        public bool SaveAfterRunAction
        {
            get { return _saveAfterRunAction; }
            set { _saveAfterRunAction = value; }
        }

        /// <summary>
        /// All addresses share this one string, so the whole joined list must fit within the 500
        /// Length set in DbMap.
        /// </summary>
        private string _errorEmail;

        /// <summary>
        /// Hata Oluştuğunda Bilgilendirilecek Email Adreslerini Noktalı Virgül İle Ayırarak Yazın
        /// </summary>
        [DataMember]
        public string ErrorEmail
        {
            get { return _errorEmail; }
            set { _errorEmail = value; }
        }

        #endregion
    }
}
