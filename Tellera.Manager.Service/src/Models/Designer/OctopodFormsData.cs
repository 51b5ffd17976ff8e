/*
 * Holds one row of the OCTOPOD_FORMS table as a plain data object with no logic: each property
 * reads and writes its own backing field directly. FormID and ProjectID both carry PrimaryKey, so
 * a row is identified by the pair, not by FormID alone. The class is marked both DataContract and
 * Serializable. DataContractSerializer therefore works from the DataMember properties, while
 * formatters that honour Serializable work from the private fields.
 */
using TELLERA.Repository;
using TELLERA.Repository.Attributes;
using System;
using System.Runtime.Serialization;

namespace Tellera.Manager.Service.Models.Designer
{
    /// <summary>
    /// OctopodForms
    /// </summary>    
    [DataContract]
    [Serializable]
    [TableProperty(Name = "OCTOPOD_FORMS", IsDbCreate = false)]
    public class OctopodFormsData
    {

        private int formID;

        private int projectID;

        private System.DateTime createDate;

        private int createUser;

        private System.DateTime updateDate;

        private int updateUser;

        /// <summary>
        /// Backs the Name property. Field-based serialization writes this field name, while
        /// DataContract serialization uses Name, so renaming either one changes a different
        /// payload.
        /// </summary>
        private string forName;

        private string tableName;

        private string displayName;

        private string help;

        private byte[] formData;

        [PrimaryKey]
        [DataMember]
        public int FormID
        {
            get
            {
                return this.formID;
            }
            set
            {
                this.formID = value;
            }
        }
        [PrimaryKey]
        [DataMember]
        public int ProjectID
        {
            get
            {
                return this.projectID;
            }
            set
            {
                this.projectID = value;
            }
        }
        /// <summary>
        /// CreateDate and CreateUser are marked NotUpdate while UpdateDate and UpdateUser are not,
        /// so only the creation pair carries that mark.
        /// </summary>
        [DataMember]
        [NotUpdate]
        public System.DateTime CreateDate
        {
            get
            {
                return this.createDate;
            }
            set
            {
                this.createDate = value;
            }
        }
        [NotUpdate]
        [DataMember]
        public int CreateUser
        {
            get
            {
                return this.createUser;
            }
            set
            {
                this.createUser = value;
            }
        }
        /// <summary>
        /// Stays DateTime.MinValue if never assigned, since DateTime is a value type with that
        /// default.
        /// </summary>
        [DataMember]
        public System.DateTime UpdateDate
        {
            get
            {
                return this.updateDate;
            }
            set
            {
                this.updateDate = value;
            }
        }
        [DataMember]
        public int UpdateUser
        {
            get
            {
                return this.updateUser;
            }
            set
            {
                this.updateUser = value;
            }
        }
        [DataMember]
        public string Name
        {
            get
            {
                return this.forName;
            }
            set
            {
                this.forName = value;
            }
        }
        [DataMember]
        public string TableName
        {
            get
            {
                return this.tableName;
            }
            set
            {
                this.tableName = value;
            }
        }
        [DataMember]
        public string DisplayName
        {
            get
            {
                return this.displayName;
            }
            set
            {
                this.displayName = value;
            }
        }
        [DataMember]
        public string Help
        {
            get
            {
                return this.help;
            }
            set
            {
                this.help = value;
            }
        }
        /// <summary>
        /// The getter hands out the stored array itself, not a copy, so a caller writing into it
        /// changes this object's form data.
        /// </summary>
        [DataMember]
        public byte[] FormData
        {
            get
            {
                return this.formData;
            }
            set
            {
                this.formData = value;
            }
        }
    }
}
