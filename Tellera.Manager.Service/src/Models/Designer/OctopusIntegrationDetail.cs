/*
 * Holds one mapping record as nine public properties, each a plain get/set over a private backing
 * field and marked [DataMember], so DataContractSerializer writes each under the property's own
 * name. Nothing here reads, checks or converts the values; whatever is assigned is returned and
 * serialized unchanged.
 */
using TELLERA.Repository.Attributes;
using System;
using System.Runtime.Serialization;

namespace Tellera.Manager.Service.Models.Designer
{
    [Serializable]
    [DataContract]
    public class OctopusIntegrationDetail
    {
        /// <summary>
        /// The backing fields carry no attributes: under [DataContract] only the [DataMember]
        /// properties are written, while serializers that honour [Serializable] work from these
        /// fields instead.
        /// </summary>
        string _FullName;
        [DataMember]

        public string FullName
        {
            get { return _FullName; }
            set { _FullName = value; }
        }

        string _IntegrationColName;
        [DataMember]

        public string IntegrationColName
        {
            get { return _IntegrationColName; }
            set { _IntegrationColName = value; }
        }

        string _IntegrationColFullName;
        [DataMember]

        public string IntegrationColFullName
        {
            get { return _IntegrationColFullName; }
            set { _IntegrationColFullName = value; }
        }


        string _FormName;
        [DataMember]

        public string FormName
        {
            get { return _FormName; }
            set { _FormName = value; }
        }

        /// <summary>
        /// DataType stays an int, while DataType_Text and IntegrationDataType are separate strings;
        /// setting one never updates the others, so any agreement among them is up to whoever fills
        /// the object.
        /// </summary>
        int _DataType;
        [DataMember]

        public int DataType
        {
            get { return _DataType; }
            set { _DataType = value; }
        }

        string _ColName;
        [DataMember]

        public string ColName
        {
            get { return _ColName; }
            set { _ColName = value; }
        }

        string _DataType_Text;
        [DataMember]

        public string DataType_Text
        {
            get { return _DataType_Text; }
            set { _DataType_Text = value; }
        }

        string _ColName_Text;
        [DataMember]

        public string ColName_Text
        {
            get { return _ColName_Text; }
            set { _ColName_Text = value; }
        }

        string _IntegrationDataType;
        [DataMember]

        public string IntegrationDataType
        {
            get { return _IntegrationDataType; }
            set { _IntegrationDataType = value; }
        }

    }
}
