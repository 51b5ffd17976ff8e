/*
 * Data models for the designer's workflow steps, report fields, table columns and uploaded files,
 * plus a general-purpose result holder. The three classes marked with TableProperty each name a
 * table and declare a private static DbMap that builds per-column settings through a chained
 * DbMapping call. OctopusWorkFlowList carries a subset of the OctopusWorkFlows fields plus
 * UserName. It adds two labels that are worked out from its FlowState and FlowProses codes each
 * time they are read. The classes share no state and need no particular call order.
 */
using System;
using System.Collections.Generic;
using System.Web;
using TELLERA.Repository;
using TELLERA.Repository.Attributes;
using TELLERA.Repository.DbMapping;
using System.Runtime.Serialization;

namespace Tellera.Manager.Service.Models.Designer
{
    /// <summary>
    /// Flat row for listing workflow steps. Unlike OctopusWorkFlows it has no project, form or
    /// document columns, and it adds display labels derived from the stored codes.
    /// </summary>
    public class OctopusWorkFlowList
    {
        [PrimaryKey]
        [DataMember]
        public int FlowID { get; set; }
        [DataMember]
        public string FlowProses { get; set; }
        [DataMember]
        public int FlowUserID { get; set; }
        [DataMember]
        public DateTime FlowDateTime { get; set; }
        [DataMember]
        public DateTime FlowEndDateTime { get; set; }
        [DataMember]
        public int FlowState { get; set; }
        [DataMember]
        public string FlowItemName { get; set; }
        [DataMember]
        public string UserName { get; set; }
        [DataMember]
        public string FlowUserDescription { get; set; }
        [DataMember]
        [VisibleFalse]
        public string FlowStateName
        {
            get
            {
                // Only the values 0, 1 and 2 have a label, so FlowState 3 or -1 gives an empty
                // string. The getter never reads the backing field, so the label is recomputed
                // from FlowState on every read, whatever was assigned through the setter.
                switch(FlowState)
                {
                    case 0:
                        return "Beklemede";
                    case 1:
                        return "Tamamlandı";
                    case 2:
                        return "Reddedildi";
                    default:
                        return "";
                }
            }
            set { _FlowStateName = value; }
        }
 
        private string _FlowStateName { get; set; }
        private string _FlowProsesName { get; set; }
        [VisibleFalse]
        [DataMember]
        public string FlowProsesName {
            get
            {
                // The match is exact and case-sensitive. A null code, "A1", or a gap in the list
                // such as "a14" falls to the default case and yields an empty string. "a233" is a
                // separate code of its own and does not match "a23".
                switch (FlowProses)
                {

                    case "a1":
                        return "Akış Başlangıcı";
                    case "a2":
                        return "Akış Bitişi";
                    case "a3":
                        return "Akış Durumu";
                    case "a4":
                        return "Formül";
                    case "a5":
                        return "Nesne";
                    case "a6":
                        return "Evrak";
                    case "a7":
                        return "Evrak Oluştur";
                    case "a8":
                        return "Evrak Sil";
                    case "a9":
                        return "Evrak Durumu";
                    case "a10":
                        return "Evrak a Aktar";
                    case "a11":
                        return "Evrak Entegrasyon";
                    case "a12":
                        return "Başlatan Kullanıcı";
                    case "a13":
                        return "Kullanıcı Bul";
                    case "a17":
                        return "E Posta Gönder";
                    case "a23":
                        return "Onaya Gönder";
                    case "a24":
                        return "Görev Formu";
                    case "a25":
                        return "Akış İptal Edildi";
                    case "a233":
                        return "Kullanıcı Onayı";
                    case "a26":
                        return "Db Query";
                    default:
                        return "";
                }
            }
            // Assigning here does not change what the getter returns, because the label is always
            // taken from FlowProses.
            set { _FlowProsesName = value; }
        }
        [DataMember]
        public string FlowItemText { get; set; }
    }

    /// <summary>
    /// Stored workflow step record for table OCTOPOD_WORK_FLOWS, with project, form, document and
    /// user references alongside the step's code, state and timestamps.
    /// </summary>
    [Serializable]
    [DataContract]
    [TableProperty(Name = "OCTOPOD_WORK_FLOWS", IsDbCreate = true)]
    public class OctopusWorkFlows
    {
        [DataMember]
        [PrimaryKey]
        public int FlowID { get; set; }
        [DataMember]
        public int FlowProjectID { get; set; }
        [DataMember]
        public string FlowFormName { get; set; }
        [DataMember]
        public string FlowProses { get; set; }
        [DataMember]
        public int FlowDocumentID { get; set; }
        [DataMember]
        public int FlowUserID { get; set; }
        [DataMember]
        public DateTime FlowDateTime { get; set; }
        [DataMember]
        public DateTime FlowEndDateTime { get; set; }
        [DataMember]
        public int FlowState { get; set; }
        [DataMember]
        public string FlowItemName { get; set; }
        [DataMember]
        [VisibleFalse]
        public string FlowFormDisplayName { get; set; }
        [DataMember]
        [VisibleFalse]
        public string FlowUserName { get; set; }
        [DataMember]
        public string FlowDescription { get; set; }
        [DataMember]
        public string FlowUserDescription { get; set; }
        [DataMember]
        public string FlowTaskFormName { get; set; }
        [DataMember]
        public string FlowItemText { get; set; }
        [DataMember]
        public string FlowItemAndor { get; set; }

        /// <summary>
        /// Each AddDbMap call returns an object that accepts the next call, and .liste ends the
        /// chain with the collected MapList entries. FlowID is marked as primary key and identity,
        /// and each listed string gets a maximum length; for example, FlowItemAndor is limited to 5
        /// characters. Properties such as FlowProjectID, FlowDocumentID and the DateTime fields get
        /// no entry in this list.
        /// </summary>
        static IList<MapList> DbMap()
        {
            var db = new DbMapping<OctopusWorkFlows>();
            return db.AddDbMap(p => p.FlowID, new MapList { IsPrimaryKey = true, IsDbNull = true, IsIdentity = true })
                .AddDbMap(p => p.FlowFormName, new MapList { Length = 250 })
                .AddDbMap(p => p.FlowProses, new MapList { Length = 50 })
                .AddDbMap(p => p.FlowDescription, new MapList { Length = 500 })
                .AddDbMap(p => p.FlowUserDescription, new MapList { Length = 500 })
                .AddDbMap(p => p.FlowTaskFormName, new MapList { Length = 500 })
                .AddDbMap(p => p.FlowItemText, new MapList { Length = 500 })
                .AddDbMap(p => p.FlowItemName, new MapList { Length = 250 })
                .AddDbMap(p => p.FlowItemAndor, new MapList { Length = 5 }).liste;
        }
    }

    /// <summary>
    /// Outcome holder: Result carries the success flag and Error the message, while Value and
    /// ResultTable carry a single value or a tabular result.
    /// </summary>
    public class RecordResult
    {
        [DataMember]
        public bool Result { get; set; }
        [DataMember]
        public string Error { get; set; }
        [DataMember]
        public object Value { get; set; }
        [DataMember]
        public System.Data.DataTable ResultTable { get; set; }

        /// <summary>
        /// Derived only from Error: null or "" gives false, and any non-empty text gives true. The
        /// empty setter discards whatever is assigned, so this can never disagree with Error.
        /// </summary>
        public bool HasError
        {
            get
            {
                return !string.IsNullOrEmpty(Error);
            }
            set { }
        }

    }

    /// <summary>
    /// Report field definition stored in OCTOPOD_REPORTS_FIELDS, linking a project and form to a
    /// named field and its query text.
    /// </summary>
    [TableProperty(Name = "OCTOPOD_REPORTS_FIELDS", IsDbCreate = true)]
    [DataContract]
    public class ReportFields
    {
        /// <summary>
        /// Nullable, so a new record can carry no key yet; DbMap marks this column as identity.
        /// </summary>
        [PrimaryKey]
        [DataMember]
        public int? FID { get; set; }
        [DataMember]
        public int FieldProjectID { get; set; }
        [DataMember]
        public string FieldFormID { get; set; }
        [DataMember]
        public string FieldName { get; set; }
        [DataMember]
        public string FieldQuery { get; set; }
        [DataMember]
        public int FiledType { get; set; }

        /// <summary>
        /// Only FID and the three string columns are mapped here. FieldFormID and FieldName are
        /// capped at 50 characters, while FieldQuery uses Length -1 instead of a fixed size.
        /// </summary>
        static IList<MapList> DbMap()
        {
            var db = new DbMapping<ReportFields>();
            return db.AddDbMap(p => p.FID, new MapList { IsPrimaryKey = true, IsDbNull = true, IsIdentity = true })
                .AddDbMap(p => p.FieldFormID, new MapList { Length = 50 })
                .AddDbMap(p => p.FieldName, new MapList { Length = 50 })
                .AddDbMap(p => p.FieldQuery, new MapList { Length = -1 }).liste;
        }
    }
    /// <summary>
    /// Column name and data type pair that can nest further columns through ChildItems, forming a
    /// tree. The VisibleFalse fields hold per-node ID, image and expand state.
    /// </summary>
    public class TableColumnList
    {
        public string COLUMN_NAME { get; set; }
        public string DATA_TYPE { get; set; }
        [VisibleFalse]
        public IList<TableColumnList> ChildItems { get; set; }
        [VisibleFalse]
        public string ID { get; set; }
        [VisibleFalse]
        public string Image { get; set; }
        [VisibleFalse]
        public bool Expand { get; set; }
    }
    /// <summary>
    /// Uploaded file record for OCTOPOD_FILES, holding the whole file body in FileContent together
    /// with the project, form and table it belongs to.
    /// </summary>
    [TableProperty(Name = "OCTOPOD_FILES", IsDbCreate = true)]
    [DataContract]
    public class UploadFileList
    {
        /// <summary>
        /// Dosyanın Id'si
        /// </summary>
        [DataMember]
        [PrimaryKey]
        public int FileID { get; set; }

        /// <summary>
        /// Geçerli Projenin Id'si.
        /// </summary>
        [DataMember]
        public int ProjectID { get; set; }

        /// <summary>
        /// Dosyaların Form Üzerindeki Kaynak Adı
        /// </summary>
        [DataMember]
        public string FormName { get; set; }

        /// <summary>
        /// Dosyanın, Form Üzerindeki Grid Kaynak Adı
        /// </summary>
        [DataMember]
        public int TableID { get; set; }

        /// <summary>
        /// Dosyanın Ad'ı
        /// </summary>
        [DataMember]
        public string FileName { get; set; }

        /// <summary>
        /// Dosyanın Tipi
        /// </summary>
        [DataMember]
        public string FileType { get; set; }

        /// <summary>
        /// Dosyanın İçeriği
        /// </summary>
        [DataMember]
        public byte[] FileContent { get; set; }

        [DataMember]
        public int FormTypeID { get; set; }

        /// <summary>
        /// FileContent uses Length -1 like FieldQuery, while the name columns are capped at 250
        /// characters and FileType at 500. ProjectID, TableID and FormTypeID have no entry.
        /// </summary>
        static IList<MapList> DbMap()
        {
            var db = new DbMapping<UploadFileList>();
            return db.AddDbMap(p => p.FileID, new MapList { IsPrimaryKey = true, IsDbNull = true, IsIdentity = true })
                .AddDbMap(p => p.FormName, new MapList { Length = 250 })
                .AddDbMap(p => p.FileName, new MapList { Length = 250 })
                .AddDbMap(p => p.FileType, new MapList { Length = 500 })
                .AddDbMap(p => p.FileContent, new MapList { Length = -1 }).liste;
        }
    }

}
