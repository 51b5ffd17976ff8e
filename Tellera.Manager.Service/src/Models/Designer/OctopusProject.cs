/*
 * Describes a project row in OCTOPOD_PROJECTS together with the designer data carried alongside
 * it. The properties up to IntegrationDbName are plain column values, and the project body and
 * workflow are held as byte arrays. Every property from SaveType on is marked VisibleFalse; that
 * group holds nested objects and lists (detail, workflow steps and connections, forms, tabs,
 * items, actions, grid columns, authorities, indexes) plus custom-form, confirmation and
 * window-form settings. DbMap supplies column settings for the key and for the text and binary
 * columns.
 */
using Tellera.Manager.Service.Models.Document;
using TELLERA.Repository.Attributes;
using TELLERA.Repository.DbMapping;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Tellera.Manager.Service.Models.Designer
{
    /// <summary>
    /// The class has both Serializable and DataContract, so it is marked for runtime serialization
    /// as well as for data-contract serialization.
    /// </summary>
    [Serializable]
    [TableProperty(Name = "OCTOPOD_PROJECTS", IsDbCreate = true)]
    [DataContract]
    public class OctopusProject
    {
        [DataMember]
        [PrimaryKey]
        public int ProjectID { get; set; }
        /// <summary>
        /// CreateDate, CreateUser and ProjectNumber carry NotUpdate, which sets them apart from
        /// UpdateDate and UpdateUser, the fields that change on later saves.
        /// </summary>
        [DataMember]
        [NotUpdate]
        public DateTime CreateDate { get; set; }
        [DataMember]
        [NotUpdate]
        public int CreateUser { get; set; }
        [DataMember]
        public DateTime UpdateDate { get; set; }
        [DataMember]
        public int UpdateUser { get; set; }
        [DataMember]
        [NotUpdate]
        public string ProjectNumber { get; set; }
        [DataMember]
        public string ProjectName { get; set; }
        [DataMember]
        public byte[] ProjectData { get; set; }
        [DataMember]
        public byte[] ProjectWorkFlow { get; set; }
        [DataMember]
        public int Versiyon { get; set; }
        [DataMember]
        public bool Active { get; set; }
        /// <summary>
        /// Every property from here to the end is marked VisibleFalse. SaveType and
        /// IntegrationDbName are the only scalar values in that group before the nested objects
        /// start.
        /// </summary>
        [DataMember]
        [VisibleFalse]
        public int SaveType { get; set; }
        [DataMember]
        [VisibleFalse]
        public string IntegrationDbName { get; set; }

        [DataMember]
        [VisibleFalse]
        public OctopusProjectDetail Detail { get; set; }
        [DataMember]
        [VisibleFalse]
        public List<OctopusWorkFlow> WorkFlow { get; set; }
        [DataMember]
        [VisibleFalse]
        public List<OctopusWorkFlowConnection> WorkFlowConnects { get; set; }
        [DataMember]
        [VisibleFalse]
        public List<OctopusForms> Forms { get; set; }
        [DataMember]
        [VisibleFalse]
        public OctopusForms Form { get; set; }
        [DataMember]
        [VisibleFalse]
        public List<OctopusTabs> Tabs { get; set; }
        [DataMember]
        [VisibleFalse]
        public List<OctopusItems> Items { get; set; }
        [DataMember]
        [VisibleFalse]
        public List<OctopusActions> Actions { get; set; }
        /// <summary>
        /// GridColList uses TemplateDetailList from the Document models namespace, which is why
        /// that using directive is at the top of the file.
        /// </summary>
        [DataMember]
        [VisibleFalse]
        public List<TemplateDetailList> GridColList { get; set; }
        [DataMember]
        [VisibleFalse]
        public List<OctopusFormAuthoritys> FormAuthoritys { get; set; }
        [DataMember]
        [VisibleFalse]
        public List<OctopusFormIndex> FormIndex { get; set; }
        [DataMember]
        [VisibleFalse]
        public string ProjectWorkFlowHtml { get; set; }
        [DataMember]
        [VisibleFalse]
        public int MasterRecorID { get; set; }
        [DataMember]
        [VisibleFalse]
        public int DetailRecorID { get; set; }
        [DataMember]
        [VisibleFalse]
        public bool CustomForm { get; set; }
        [DataMember]
        [VisibleFalse]
        public string CustomFormName { get; set; }
        [DataMember]
        [VisibleFalse]
        public string CustomFormData { get; set; }
        [DataMember]
        [VisibleFalse]
        public int CustomFormHeight { get; set; }
        [DataMember]
        [VisibleFalse]
        public int CustomFormWidht { get; set; }
        [DataMember]
        [VisibleFalse]
        public bool Confirmation { get; set; }
        [DataMember]
        [VisibleFalse]
        public int ConfirmationID { get; set; }
        [DataMember]
        [VisibleFalse]
        public string ConfirmationElemID { get; set; }
        [DataMember]
        [VisibleFalse]
        public bool OpenWindowForm { get; set; }
        [DataMember]
        [VisibleFalse]
        public string OpenWindowFormActionID { get; set; }


        /// <summary>
        /// Builds the column settings. ProjectID is an identity primary key, ProjectNumber and
        /// ProjectName are capped at 250, and the two byte-array columns get length -1. Any
        /// property not listed here gets no extra setting from this method.
        /// </summary>
        static IList<MapList> DbMap()
        {
            TELLERA.Repository.DbMapping.DbMapping<OctopusProject> db = new DbMapping<OctopusProject>();
            db.AddDbMap(p => p.ProjectID, new MapList() { IsPrimaryKey = true, IsDbNull = true, IsIdentity = true })
                .AddDbMap(p => p.ProjectNumber, new MapList() { Length = 250 })
                .AddDbMap(p => p.ProjectName, new MapList() { Length = 250 })
                .AddDbMap(p => p.ProjectData, new MapList() { Length = -1 })
                .AddDbMap(p => p.ProjectWorkFlow, new MapList() { Length = -1 });
            return db.liste;
        }
    }
}
