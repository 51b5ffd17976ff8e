/*
 * Defines the serializable data contracts for a designer project. OctopusProjectDetail bundles
 * lists of workflow elements, the links between them, forms, tabs, items, actions, grid columns,
 * form permissions and form index entries, plus an integration database name. Each OctopusWorkFlow
 * nests its own list of OctopusWorkFlowDetail rows. OctopusProjectList and OctopusServiceLogs are
 * tied to named tables through TableProperty. The log class also builds its column settings in
 * DbMap using the chained DbMapping helper.
 */
using TELLERA.Repository.Attributes;
using TELLERA.Repository.DbMapping;
using Tellera.Manager.Service.Models.Document;
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Runtime.Serialization;

namespace Tellera.Manager.Service.Models.Designer
{
    /// <summary>
    /// No property has an initializer, so every list on a new instance is null. A deserialized
    /// instance also keeps null for any member missing from the input, so readers must allow for
    /// null as well as empty lists. Because the class is a DataContract, DataContractSerializer
    /// writes only DataMember members, and here that is all of them.
    /// </summary>
    [Serializable]
    [DataContract]
    public class OctopusProjectDetail
    {
        /// <summary>
        /// WorkFlow yapılarını iceriyor..
        /// </summary>
        [DataMember]
        public List<OctopusWorkFlow> WorkFlow { get; set; }


        /// <summary>
        /// Formlar arasındaki omtyağı 
        /// </summary>
        [DataMember]
        public List<OctopusWorkFlowConnection> WorkFlowConnects { get; set; }

        /// <summary>
        /// Formları Tutuyor
        /// </summary>
        [DataMember]
        public List<OctopusForms> Forms { get; set; }



        /// <summary>
        /// Form içindeki tabları Tutuyor..
        /// </summary>
        [DataMember]
        public List<OctopusTabs> Tabs { get; set; }


        [DataMember]
        public List<OctopusItems> Items { get; set; }

        /// <summary>
        /// Actionları Tutuyor
        /// </summary>
        [DataMember]
        public List<OctopusActions> Actions { get; set; }


        [DataMember]
        public List<TemplateDetailList> GridColList { get; set; }

        /// <summary>
        /// Form Izinleri 
        /// </summary>
        [DataMember]
        public List<OctopusFormAuthoritys> FormAuthoritys { get; set; }


        [DataMember]
        public List<OctopusFormIndex> FormIndex { get; set; }


        /// <summary>
        /// A plain string with no default value, so it stays null unless a caller sets it.
        /// </summary>
        [DataMember]
        public string IntegrationDbName { get; set; }
    }

    /// <summary>
    /// The row keeps its users as the numeric CreateUser and UpdateUser. CreateDate and UpdateDate
    /// are non-nullable DateTime, so an unset date reads as DateTime.MinValue rather than null, and
    /// an unset Active reads as false.
    /// </summary>
    [Serializable]
    [DataContract]
    [TableProperty(Name = "OCTOPOD_PROJECTS")]
    public class OctopusProjectList
    {
        [DataMember]
        public int ProjectID { get; set; }

        [DataMember]
        public string ProjectNumber { get; set; }

        [DataMember]
        public string ProjectName { get; set; }

        [DataMember]
        public DateTime CreateDate { get; set; }

        [DataMember]
        public int CreateUser { get; set; }

        [DataMember]
        public DateTime UpdateDate { get; set; }

        [DataMember]
        public int UpdateUser { get; set; }

        [DataMember]
        public bool Active { get; set; }


        /// <summary>
        /// CreateUser 
        /// Fakedir Db ile alakası yoktur
        /// </summary>
        [DataMember]
        public string CreateUserName { get; set; }

        /// <summary>
        /// UpdateUser 
        /// Fakedir Db ile alakası yoktur
        /// </summary>
        [DataMember]
        public string UpdateUserName { get; set; }

    }


    /// <summary>
    /// This class adds IsDbCreate to its TableProperty. LogID is marked as the primary key twice:
    /// by the PrimaryKey attribute and again inside DbMap.
    /// </summary>
    [TableProperty(Name = "OCTOPOD_SERVICES_LOGS", IsDbCreate = true)]
    public class OctopusServiceLogs
    {
        [PrimaryKey]
        [DataMember]
        public int LogID { get; set; }

        [DataMember]
        public DateTime CreateDate { get; set; }

        [DataMember]
        public int CustomerID { get; set; }

        [DataMember]
        public int UserID { get; set; }

        [DataMember]
        public string Methods { get; set; }

        /// <summary>
        /// Builds the per-property column settings. LogID is flagged as primary key and identity
        /// with IsDbNull set, and Methods gets a length of 500. CreateDate, CustomerID and UserID
        /// get no entry in the list. The lambdas name each property by expression rather than by a
        /// string, so renaming a property keeps the mapping in step.
        /// </summary>
        private static IList<MapList> DbMap()
        {
            var ayarlar = new DbMapping<OctopusServiceLogs>();
            // Each AddDbMap call returns the same mapping so calls can be chained; a second entry
            // for one property adds to the list rather than replacing the first.
            ayarlar.AddDbMap(p => p.LogID, new MapList
            {
                IsPrimaryKey = true,
                IsDbNull = true,
                IsIdentity = true
            })
            .AddDbMap(p => p.Methods, new MapList() { Length = 500 });
            // The returned list holds exactly the two entries added by the chain above, in the
            // order they were added.
            return ayarlar.liste;
        }

    }
    /// <summary>
    /// A tab points to its form through the string FormID, while its own key, TabID, is an int.
    /// Visible and FontSize default to false and 0 when a serialized tab leaves them out.
    /// </summary>
    [Serializable]
    [DataContract]
    public class OctopusTabs
    {
        /// <summary>
        /// PrimaryKey
        /// </summary>
        [PrimaryKey]
        [DataMember]
        public int TabID { get; set; }
        [DataMember]
        public string FormID { get; set; }
        [DataMember]
        public string Name { get; set; }
        [DataMember]
        public string DisplayName { get; set; }
        [DataMember]
        public string Help { get; set; }
        [DataMember]
        public bool Visible { get; set; }
        [DataMember]
        public int FontSize { get; set; }
    }
    /// <summary>
    /// Describes one workflow element with its text, size, position, colours, font, format,
    /// queries, visibility, mail and user settings. Width, height, font size and text alignment are
    /// whole numbers, while position is stored as double.
    /// </summary>
    [Serializable]
    [DataContract]
    public class OctopusWorkFlow
    {
        [DataMember]
        public string FieldType { get; set; }
        [DataMember]
        public string FieldTypeOption { get; set; }
        [DataMember]
        public string FieldName { get; set; }
        [DataMember]
        public string FieldUserName { get; set; }
        [DataMember]
        public string FieldText { get; set; }
        [DataMember]
        public int FieldWidth { get; set; }
        [DataMember]
        public int FieldHeight { get; set; }
        /// <summary>
        /// Top and left are double, unlike the int width and height, so fractional positions such
        /// as 12.5 survive a round trip without rounding.
        /// </summary>
        [DataMember]
        public double FieldTop { get; set; }
        [DataMember]
        public double FieldLeft { get; set; }
        [DataMember]
        public string FieldBackColor { get; set; }
        [DataMember]
        public string FieldForeColor { get; set; }
        [DataMember]
        public int FieldFontSize { get; set; }
        [DataMember]
        public string FieldFontWeight { get; set; }
        [DataMember]
        public int FieldTextAlign { get; set; }
        [DataMember]
        public string FieldFormat { get; set; }
        [DataMember]
        public string FieldQuery { get; set; }
        [DataMember]
        public string FieldQuery2 { get; set; }
        [DataMember]
        public string FieldQuery3 { get; set; }

        /// <summary>
        /// Objenin Gizlenmesi için Yapıldı 
        /// </summary>
        [DataMember]
        public bool FieldVisible { get; set; }


        /// <summary>
        /// Taskın Ozel Tanımlanan Formlardan Calısması için Yapıldı 
        /// </summary>
        [DataMember]
        public bool FieldOnlyForm { get; set; }


        /// <summary>
        /// Task Mailleri için tanımlanıyor...
        /// Gonderilecek Alıcı Mail Adresi...
        /// </summary>
        [DataMember]
        public string FieldEmail { get; set; }


        /// <summary>
        /// Arason şeklinde Yetkili alan kullanıcılarıda tutabilecegimiz alan.
        /// </summary>
        [DataMember]
        public string FieldUsers { get; set; }


        /// <summary>
        /// Varible Seklinde Kayıt Edilecek sanal alan...
        /// </summary>
        [DataMember]
        public string FieldVarible { get; set; }


        /// <summary>
        /// Task Mailleri için tanımlanıyor
        /// Mailin gidecegi object ise
        /// == true ise Mail Gider
        /// </summary>
        [DataMember]
        public bool TaskFormMail { get; set; }

        /// <summary>
        /// Label Link Edilmesi Gerektiyse
        /// Link Text Değerini Tut
        /// </summary>
        [DataMember]
        public string LinkText { get; set; }


        /// <summary>
        /// The element's nested rows travel with it when serialized, and the list is null unless
        /// assigned.
        /// </summary>
        [VisibleFalse]
        [DataMember]
        public List<OctopusWorkFlowDetail> Detail { get; set; }

    }
    /// <summary>
    /// Every member is a string, ID included, so a connection carries no numeric key. Its Source
    /// and Target values are plain text.
    /// </summary>
    [Serializable]
    [DataContract]
    public class OctopusWorkFlowConnection
    {
        [DataMember]
        public string ID { get; set; }
        [DataMember]
        public string Source { get; set; }
        [DataMember]
        public string Target { get; set; }
        [DataMember]
        public string ResultType { get; set; }
        [DataMember]
        public string Color { get; set; }
        [DataMember]
        public string UserName { get; set; }
        /// <summary>
        /// The forms this link applies to, each written as ^FormName^.
        /// </summary>
        [DataMember]
        public string Forms { get; set; }
    }

    /// <summary>
    /// ItemType is the only numeric member. ItemValue is stored as a string whatever ItemValueType
    /// holds, so any conversion to another type has to happen where the value is read.
    /// </summary>
    [Serializable]
    [DataContract]
    public class OctopusWorkFlowDetail
    {
        [DataMember]
        public int ItemType { get; set; }
        [DataMember]
        public string ItemName { get; set; }
        [DataMember]
        public string ItemHeader { get; set; }
        [DataMember]
        public string ItemID { get; set; }
        [DataMember]
        public string ItemValueType { get; set; }
        [DataMember]
        public string ItemValue { get; set; }
        [DataMember]
        public string ItemCondition { get; set; }
        [DataMember]
        public string ItemCriter { get; set; }
        [DataMember]
        public string ItemAndor { get; set; }



    }

}
