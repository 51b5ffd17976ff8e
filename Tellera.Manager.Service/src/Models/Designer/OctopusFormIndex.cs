/*
 * Describes one index on a form: an id, the form it belongs to, whether it is unique, its columns
 * and a state code, all held as plain properties. It has no TableProperty or DbMap, so unlike the
 * other models here it names no table of its own.
 */
using TELLERA.Repository;
using TELLERA.Repository.Attributes;
using System;
using System.Runtime.Serialization;

namespace Tellera.Manager.Service.Models.Designer
{
    [DataContract]
    [Serializable]
    public class OctopusFormIndex
    {

        private string indexID;

        /// <summary>
        /// A string, while OctopodFormsData.FormID is an int, so matching the two needs a
        /// conversion.
        /// </summary>
        private string indexFormID;

        private bool indexUnique;

        /// <summary>
        /// All of the index's columns are kept together in this one string.
        /// </summary>
        private string indexColumns;

        private int indexState;

        [DataMember]
        public string IndexID
        {
            get
            {
                return this.indexID;
            }
            set
            {
                this.indexID = value;
            }
        }
        [DataMember]
        public string IndexFormID
        {
            get
            {
                return this.indexFormID;
            }
            set
            {
                this.indexFormID = value;
            }
        }
        [DataMember]
        public bool IndexUnique
        {
            get
            {
                return this.indexUnique;
            }
            set
            {
                this.indexUnique = value;
            }
        }
        [DataMember]
        public string IndexColumns
        {
            get
            {
                return this.indexColumns;
            }
            set
            {
                this.indexColumns = value;
            }
        }
        [DataMember]
        public int IndexState
        {
            get
            {
                return this.indexState;
            }
            set
            {
                this.indexState = value;
            }
        }
    }
}
