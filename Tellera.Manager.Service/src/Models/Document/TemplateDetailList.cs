/*
 * Holds the settings of one column in a template's detail list: keys linking it to a field
 * parameter, template detail and template, plus display, validation, list lookup, inline list,
 * per-language caption, change and filter settings. It has no behaviour of its own; every value is
 * stored as given and nothing here checks or parses it. All properties are DataMember, so the
 * whole object crosses data contract serialization, and Serializable also allows runtime
 * serialization. The repository attributes tie the class to a table name, mark its key and tag
 * some properties.
 */
using System;
using System.Data.SqlClient;
using System.Runtime.Serialization;
using TELLERA.Repository.Attributes;

namespace Tellera.Manager.Service.Models.Document
{
    [Serializable]
    [DataContract]
    [TableProperty(Name = "OCTOPOD_TEMPLATES__DETAILS_LIST")]
    public class TemplateDetailList
    {
        /// <summary>
        /// DID is the only property marked PrimaryKey.
        /// </summary>
        [PrimaryKey]
        [DataMember]
        public int DID { get; set; }
        /// <summary>
        /// FieldParamID, TemplateDetailID and FieldID are the only properties tagged
        /// NotDisplayGrid.
        /// </summary>
        [DataMember]
        [NotDisplayGrid]
        public int FieldParamID { get; set; }
        [DataMember]
        [NotDisplayGrid]
        public int TemplateDetailID { get; set; }
        [DataMember]
        [NotDisplayGrid]
        public string FieldID { get; set; }
        [DataMember]
        public int ColumnType { get; set; }
        /// <summary>
        /// TemplateID is nullable, unlike the other integer keys, so a column can be held without a
        /// template value; null stays null rather than becoming 0.
        /// </summary>
        [DataMember]
        public int? TemplateID { get; set; }
        [DataMember]
        public string ColumnDescription { get; set; }
        [DataMember]
        public string ColumnName { get; set; }
        [DataMember]
        public int ColumnWidth { get; set; }
        [DataMember]
        public int ColumnTableWidth { get; set; }
        [DataMember]
        public string ColumnFormat { get; set; }
        [DataMember]
        public int ColumnTextAlign { get; set; }
        [DataMember]
        public bool ColumnNotNull { get; set; }
        [DataMember]
        public string ColumnValidation { get; set; }
        [DataMember]
        public string ColumnDefaultValue { get; set; }
        /// <summary>
        /// Minimum and maximum are strings, so this class neither compares them nor requires the
        /// minimum to be below the maximum.
        /// </summary>
        [DataMember]
        public string ColumnMinValue { get; set; }
        [DataMember]
        public string ColumnMaxValue { get; set; }
        [DataMember]
        public string ColumnCalculate { get; set; }
        [DataMember]
        public bool ColumnOnlyGrid { get; set; }
        [DataMember]
        public bool ColumnEditable { get; set; }
        [DataMember]
        public string ColumnSetColumn { get; set; }
        [DataMember]
        public int ColumnOrderNo { get; set; }
        /// <summary>
        /// Nullable, so an unset list id is null, which is distinct from 0.
        /// </summary>
        [DataMember]
        public int? ColumnOpenListID { get; set; }
        [DataMember]
        public string ColumnOpenListCriter { get; set; }
        /// <summary>
        /// Properties tagged VisibleFalse still carry DataMember and are serialized like the rest.
        /// </summary>
        [DataMember]
        [VisibleFalse]
        public string ColumnOpenListParameter { get; set; }
        [DataMember]
        [VisibleFalse]
        public string ColumnOnFocusSql { get; set; }
        [DataMember]
        [VisibleFalse]
        public bool ColumnVisible { get; set; }
        [DataMember]
        [VisibleFalse]
        public bool NewCool { get; set; }
        [DataMember]
        [VisibleFalse]
        public bool Remove { get; set; }

        [VisibleFalse]
        [DataMember]
        public string TableName { get; set; }
        [VisibleFalse]
        [DataMember]
        public string PageName { get; set; }
        [VisibleFalse]
        [DataMember]
        public string ColumnInlineListQuery { get; set; }
        [VisibleFalse]
        [DataMember]
        public int ColumnInlineKeyCode { get; set; }
        [VisibleFalse]
        [DataMember]
        public string ColumnInlineListSetField { get; set; }
        [VisibleFalse]
        [DataMember]
        public string ColumnInlineListHeader { get; set; }
        [VisibleFalse]
        [DataMember]
        public bool ColumnInlineListStatus { get; set; }
        [DataMember]
        public bool ColumnAutoComplate { get; set; }
        [DataMember]
        [VisibleFalse]
        public int ColumnInlineListType { get; set; }


        /// <summary>
        /// One caption string per language code; each is independent and may be null or empty.
        /// </summary>
        [DataMember]
        public string ColumnLangEn { get; set; }
        [DataMember]
        public string ColumnLangDe { get; set; }
        [DataMember]
        public string ColumnLangRs { get; set; }
        [DataMember]
        public string ColumnLangBg { get; set; }
        [DataMember]
        public string ColumnLangGre { get; set; }
        [DataMember]
        public string ColumnLangKsa { get; set; }
        [DataMember]
        public string ColumnForeColor { get; set; }
        /// <summary>
        /// ColumnChangeSql and ColumnChangeMapping are plain text here; the class neither parses
        /// nor runs them.
        /// </summary>
        [DataMember]
        public string ColumnChangeSql { get; set; }
        [DataMember]
        public string ColumnChangeMapping { get; set; }
        [DataMember]
        public string ColumnFilterType { get; set; }
        [DataMember]
        public string ColumnFilterValue { get; set; }

    }
}
