/*
 * Holds the full definition of a designed form: its names and table, HtmlCode text, container
 * size, a set of bool switches such as FormSave, FormDelete, FormNew and FormPrint, report
 * settings, query strings and styling. Unlike the other models here, it has no TableProperty
 * attribute and no DbMap; only FormID carries PrimaryKey. It is marked both DataContract and
 * Serializable, and every property has DataMember, so DataContractSerializer includes all of them.
 */
using System;
using System.Data.SqlClient;
using System.Runtime.Serialization;
using System.Web;
using TELLERA.Repository.Attributes;
using TELLERA.Repository.DbMapping;

namespace Tellera.Manager.Service.Models.Designer
{
    [DataContract]
    [Serializable]
    public class OctopusForms
    {
        [PrimaryKey, DataMember]
        public int FormID
        {
            get; set;
        }

        [DataMember]
        public string Name
        {
            get; set;
        }

        [DataMember]
        public string TableName
        {
            get; set;
        }

        [DataMember]
        public string DisplayName
        {
            get; set;
        }

        [DataMember]
        public string Help
        {
            get; set;
        }

        /// <summary>
        /// Visible and the other bool properties below are non-nullable, so each one starts false
        /// on a new instance, and a caller must set any flag it wants on.
        /// </summary>
        [DataMember]
        public bool Visible
        {
            get; set;
        }

        [DataMember]
        public string HtmlCode
        {
            get; set;
        }
        /// <summary>
        /// ContainerHeight, ContainerWidth and FontSize are ints that start at 0; this class does
        /// not check their units or bounds.
        /// </summary>
        [DataMember]
        public int ContainerHeight
        {
            get; set;
        }

        [DataMember]
        public int ContainerWidth
        {
            get; set;
        }

        [DataMember]
        public bool WorkFlow
        {
            get; set;
        }



        /// <summary>
        /// FormType is an int here, while OctopusFormTypes.FormType is a string, so the two cannot
        /// be swapped without a conversion.
        /// </summary>
        [DataMember]
        public int FormType
        {
            get; set;
        }
        [DataMember]
        public int FormReportType
        {
            get; set;
        }
        /// <summary>
        /// FormReportQuery and FormBeforeAfterWhereSql hold query text as raw strings; this class
        /// stores them exactly as given and builds nothing from them.
        /// </summary>
        [DataMember]
        public string FormReportQuery
        {
            get; set;
        }

        [DataMember]
        public string FormReportFileName
        {
            get; set;
        }
        [DataMember]
        public int FormFormType
        {
            get; set;
        }
        [DataMember]
        public bool FormSave
        {
            get; set;
        }
        [DataMember]
        public bool FormDelete
        {
            get; set;
        }
        [DataMember]
        public bool FormNew
        {
            get; set;
        }
        [DataMember]
        public bool FormPrint
        {
            get; set;
        }
        [DataMember]
        public bool FormForm
        {
            get; set;
        }
        [DataMember]
        public bool FormAfter
        {
            get; set;
        }
        [DataMember]
        public bool FormBefore
        {
            get; set;
        }
        [DataMember]
        public bool FormAktion
        {
            get; set;
        }
        [DataMember]
        public bool FormIntegration
        {
            get; set;
        }

        [DataMember]
        public int FontSize
        {
            get; set;
        }

        [DataMember]
        public bool FormMasterGrid
        {
            get; set;
        }

        [DataMember]

        public bool FormSaveAfterPrint
        {
            get; set;
        }

        [DataMember]
        public bool FormSaveAfterRefresh
        {
            get; set;
        }


        [DataMember]
        public string FormBeforeAfterWhereSql
        {
            get; set;
        }

        /// <summary>
        /// FormSaveConfirm is a bool while FormDeleteConfirm is a string, so the two confirmation
        /// settings hold different kinds of value.
        /// </summary>
        [DataMember]
        public bool FormSaveConfirm
        {
            get; set;
        }

        [DataMember]
        public string FormDeleteConfirm
        {
            get; set;
        }

        [DataMember]
        public string FormImage
        {
            get; set;
        }
        [DataMember]
        public string FormFont
        {
            get; set;
        }

        /// <summary>
        /// FormBackColor and FormForeColor are free strings, and no colour format is enforced on
        /// them.
        /// </summary>
        [DataMember]
        public string FormBackColor
        {
            get; set;
        }

        [DataMember]
        public string FormForeColor
        {
            get; set;
        }

        /// <summary>
        /// FormLockType is a plain int that defaults to 0, and this class defines no set of allowed
        /// values for it.
        /// </summary>
        [DataMember]
        public int FormLockType
        {
            get; set;
        }
    }
}
