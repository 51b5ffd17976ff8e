/*
 * Stores the settings of one designer item as a long list of independent properties, each a plain
 * get/set over a private backing field with no validation, conversion or cross-field logic. Every
 * property is marked [DataMember], so DataContractSerializer carries all of them under their
 * property names. An instance is purely a value holder, filled by whoever builds or deserializes
 * it. ItemID is the one member flagged [PrimaryKey] and FieldType_Text the one flagged
 * [VisibleFalse]; whatever those markers mean is decided by the code that reads them, not here.
 */
using System;
using System.Runtime.Serialization;
using TELLERA.Repository.Attributes;

namespace Tellera.Manager.Service.Models.Designer
{
    /// <summary>
    /// [DataContract] makes DataContractSerializer write only the [DataMember] members, and for
    /// that serializer it takes precedence over [Serializable]; [Serializable] matters only to
    /// serializers that work from the private fields.
    /// </summary>
    [Serializable]
    [DataContract]
    public class OctopusItems
    {
        /// <summary>
        /// The attributes here come from TELLERA.Repository.Attributes and sit beside [DataMember].
        /// They do not change how DataContractSerializer writes the property.
        /// </summary>
        int _ItemID;
        /// <summary>
        /// ItemID is an int that defaults to 0 on a new instance, while TabID and FormID below are
        /// strings that default to null, so the three identifiers cannot be compared directly
        /// without conversion.
        /// </summary>
        [DataMember]
        [PrimaryKey]
        public int ItemID
        {
            get { return _ItemID; }
            set { _ItemID = value; }
        }

        string _TabID;
        [DataMember]

        public string TabID
        {
            get { return _TabID; }
            set { _TabID = value; }
        }

        string _FormID;
        [DataMember]

        public string FormID
        {
            get { return _FormID; }
            set { _FormID = value; }
        }

        int _FieldType;
        [DataMember]

        public int FieldType
        {
            get { return _FieldType; }
            set { _FieldType = value; }
        }


        /// <summary>
        /// FieldType_Text is an int like FieldType and is the only property here marked
        /// [VisibleFalse]; neither setter touches the other, so the two values change
        /// independently.
        /// </summary>
        int _FieldType_Text;
        [DataMember]
        [VisibleFalse]
        public int FieldType_Text
        {
            get { return _FieldType_Text; }
            set { _FieldType_Text = value; }
        }

        /// <summary>
        /// FieldTypeOption is another independent int; no code in this class restricts which values
        /// it may take for a given FieldType.
        /// </summary>
        int _FieldTypeOption;
        [DataMember]

        public int FieldTypeOption
        {
            get { return _FieldTypeOption; }
            set { _FieldTypeOption = value; }
        }

        string _FieldName;
        [DataMember]

        public string FieldName
        {
            get { return _FieldName; }
            set { _FieldName = value; }
        }

        string _FieldUserName;
        [DataMember]

        public string FieldUserName
        {
            get { return _FieldUserName; }
            set { _FieldUserName = value; }
        }

        string _FieldText;
        [DataMember]

        public string FieldText
        {
            get { return _FieldText; }
            set { _FieldText = value; }
        }

        /// <summary>
        /// Width and height are ints, while FieldTop, FieldLeft and later FieldRight are doubles,
        /// so positions can hold fractional values such as 12.5 but sizes cannot; a new item starts
        /// at 0 for all five.
        /// </summary>
        int _FieldWidth;
        [DataMember]

        public int FieldWidth
        {
            get { return _FieldWidth; }
            set { _FieldWidth = value; }
        }

        int _FieldHeight;
        [DataMember]

        public int FieldHeight
        {
            get { return _FieldHeight; }
            set { _FieldHeight = value; }
        }

        double _FieldTop;
        [DataMember]

        public double FieldTop
        {
            get { return _FieldTop; }
            set { _FieldTop = value; }
        }

        double _FieldLeft;
        [DataMember]

        public double FieldLeft
        {
            get { return _FieldLeft; }
            set { _FieldLeft = value; }
        }

        /// <summary>
        /// These styling values, and further down the text font, box shadow and custom CSS, are raw
        /// strings with no format check, so any text assigned is stored and serialized unchanged.
        /// </summary>
        string _FieldBackColor;
        [DataMember]

        public string FieldBackColor
        {
            get { return _FieldBackColor; }
            set { _FieldBackColor = value; }
        }

        string _FieldForeColor;
        [DataMember]

        public string FieldForeColor
        {
            get { return _FieldForeColor; }
            set { _FieldForeColor = value; }
        }

        /// <summary>
        /// FieldFontSize, FieldTextAlign and FieldTableWidth are plain ints with no range check, so
        /// zero or negative values are kept exactly as assigned.
        /// </summary>
        int _FieldFontSize;
        [DataMember]

        public int FieldFontSize
        {
            get { return _FieldFontSize; }
            set { _FieldFontSize = value; }
        }

        string _FieldFontWeight;
        [DataMember]

        public string FieldFontWeight
        {
            get { return _FieldFontWeight; }
            set { _FieldFontWeight = value; }
        }


        int _FieldTextAlign;
        [DataMember]

        public int FieldTextAlign
        {
            get { return _FieldTextAlign; }
            set { _FieldTextAlign = value; }
        }


        int _FieldTableWidth;
        [DataMember]

        public int FieldTableWidth
        {
            get { return _FieldTableWidth; }
            set { _FieldTableWidth = value; }
        }

        /// <summary>
        /// Default value, mask and format are free strings; null is allowed, and with the
        /// serializer's defaults a null string is written as a nil element rather than left out.
        /// </summary>
        string _FieldDefaultValue;
        [DataMember]

        public string FieldDefaultValue
        {
            get { return _FieldDefaultValue; }
            set { _FieldDefaultValue = value; }
        }

        string _FieldMask;
        [DataMember]

        public string FieldMask
        {
            get { return _FieldMask; }
            set { _FieldMask = value; }
        }

        string _FieldFormat;
        [DataMember]

        public string FieldFormat
        {
            get { return _FieldFormat; }
            set { _FieldFormat = value; }
        }

        /// <summary>
        /// Every bool member such as this one is false on a new instance. It is also false when a
        /// deserialized payload leaves the element out, because DataContractSerializer does not run
        /// constructors. FieldVisible and FieldEditable therefore start false until they are set.
        /// </summary>
        bool _FieldMultiSelect;
        [DataMember]

        public bool FieldMultiSelect
        {
            get { return _FieldMultiSelect; }
            set { _FieldMultiSelect = value; }
        }

        /// <summary>
        /// Up to three query strings are kept side by side in FieldQuery, FieldQuery2 and
        /// FieldQuery3; the class never combines, parses or runs them.
        /// </summary>
        string _FieldQuery;
        [DataMember]

        public string FieldQuery
        {
            get { return _FieldQuery; }
            set { _FieldQuery = value; }
        }


        string _FieldQuery2;
        [DataMember]

        public string FieldQuery2
        {
            get { return _FieldQuery2; }
            set { _FieldQuery2 = value; }
        }

        string _FieldQuery3;
        [DataMember]

        public string FieldQuery3
        {
            get { return _FieldQuery3; }
            set { _FieldQuery3 = value; }
        }

        string _FieldDropDownValue;
        [DataMember]

        public string FieldDropDownValue
        {
            get { return _FieldDropDownValue; }
            set { _FieldDropDownValue = value; }
        }

        string _FieldHelp;
        [DataMember]

        public string FieldHelp
        {
            get { return _FieldHelp; }
            set { _FieldHelp = value; }
        }

        /// <summary>
        /// FieldVisible, FieldOnlyForm and the later FieldReadOnly and FieldEditable are separate
        /// flags; nothing here stops a combination such as read-only and editable from both being
        /// true.
        /// </summary>
        bool _FieldVisible;
        [DataMember]

        public bool FieldVisible
        {
            get { return _FieldVisible; }
            set { _FieldVisible = value; }
        }

        bool _FieldOnlyForm;
        [DataMember]

        public bool FieldOnlyForm
        {
            get { return _FieldOnlyForm; }
            set { _FieldOnlyForm = value; }
        }

        /// <summary>
        /// One string per language suffix follows, six in all from LangEn to LangKsa. Each is
        /// independent and may be null, and adding a language means adding another [DataMember]
        /// property.
        /// </summary>
        string _LangEn;
        [DataMember]

        public string LangEn
        {
            get { return _LangEn; }
            set { _LangEn = value; }
        }

        string _LangDe;
        [DataMember]

        public string LangDe
        {
            get { return _LangDe; }
            set { _LangDe = value; }
        }

        string _LangRs;
        [DataMember]

        public string LangRs
        {
            get { return _LangRs; }
            set { _LangRs = value; }
        }

        string _LangBg;
        [DataMember]

        public string LangBg
        {
            get { return _LangBg; }
            set { _LangBg = value; }
        }

        string _LangGre;
        [DataMember]

        public string LangGre
        {
            get { return _LangGre; }
            set { _LangGre = value; }
        }

        string _LangKsa;
        [DataMember]
        public string LangKsa
        {
            get { return _LangKsa; }
            set { _LangKsa = value; }
        }

        /// <summary>
        /// The edit-form name and its numbered items are separate strings.
        /// FieldDependenciesFormName sits between FieldEditFormItem5 and FieldEditFormItem6 in the
        /// source, but because no Order is set, DataContractSerializer writes members
        /// alphabetically, so source position has no effect on the serialized layout.
        /// </summary>
        string _FieldEditFormName;
        [DataMember]

        public string FieldEditFormName
        {
            get { return _FieldEditFormName; }
            set { _FieldEditFormName = value; }
        }

        string _FieldEditFormItem1;
        [DataMember]

        public string FieldEditFormItem1
        {
            get { return _FieldEditFormItem1; }
            set { _FieldEditFormItem1 = value; }
        }

        string _FieldEditFormItem2;
        [DataMember]

        public string FieldEditFormItem2
        {
            get { return _FieldEditFormItem2; }
            set { _FieldEditFormItem2 = value; }
        }

        string _FieldEditFormItem3;
        [DataMember]

        public string FieldEditFormItem3
        {
            get { return _FieldEditFormItem3; }
            set { _FieldEditFormItem3 = value; }
        }

        string _FieldEditFormItem4;
        [DataMember]

        public string FieldEditFormItem4
        {
            get { return _FieldEditFormItem4; }
            set { _FieldEditFormItem4 = value; }
        }

        string _FieldEditFormItem5;
        [DataMember]

        public string FieldEditFormItem5
        {
            get { return _FieldEditFormItem5; }
            set { _FieldEditFormItem5 = value; }
        }

        string _FieldDependenciesFormName;
        [DataMember]

        public string FieldDependenciesFormName
        {
            get { return _FieldDependenciesFormName; }
            set { _FieldDependenciesFormName = value; }
        }

        string _FieldEditFormItem6;
        [DataMember]

        public string FieldEditFormItem6
        {
            get { return _FieldEditFormItem6; }
            set { _FieldEditFormItem6 = value; }
        }

        string _FieldEditFormItem7;
        [DataMember]

        public string FieldEditFormItem7
        {
            get { return _FieldEditFormItem7; }
            set { _FieldEditFormItem7 = value; }
        }

        bool _FieldReadOnly;
        [DataMember]

        public bool FieldReadOnly
        {
            get { return _FieldReadOnly; }
            set { _FieldReadOnly = value; }
        }

        /// <summary>
        /// No DataMember Name is given here or anywhere in the class, so each property name is its
        /// serialized element name. Renaming BondedVarible or any other property therefore changes
        /// the data that existing callers send and expect.
        /// </summary>
        string _BondedVarible;
        [DataMember]

        public string BondedVarible
        {
            get { return _BondedVarible; }
            set { _BondedVarible = value; }
        }

        string _BondedVaribleField;
        [DataMember]

        public string BondedVaribleField
        {
            get { return _BondedVaribleField; }
            set { _BondedVaribleField = value; }
        }


        string _BondedVaribleField1;
        [DataMember]

        public string BondedVaribleField1
        {
            get { return _BondedVaribleField1; }
            set { _BondedVaribleField1 = value; }
        }

        string _BondedVaribleFieldName;
        [DataMember]

        public string BondedVaribleFieldName
        {
            get { return _BondedVaribleFieldName; }
            set { _BondedVaribleFieldName = value; }
        }

        /// <summary>
        /// HorizontalFit is a flag stored beside the numeric position values; nothing in this class
        /// recomputes FieldWidth or FieldRight when it changes.
        /// </summary>
        bool _HorizontalFit;
        [DataMember]

        public bool HorizontalFit
        {
            get { return _HorizontalFit; }
            set { _HorizontalFit = value; }
        }

        double _FieldRight;
        [DataMember]

        public double FieldRight
        {
            get { return _FieldRight; }
            set { _FieldRight = value; }
        }

        /// <summary>
        /// HaveAction, HaveActionEnter and HaveActionF10 are stored independently; setting one
        /// leaves the others as they were.
        /// </summary>
        bool _HaveAction;
        [DataMember]

        public bool HaveAction
        {
            get { return _HaveAction; }
            set { _HaveAction = value; }
        }

        bool _HaveActionEnter;
        [DataMember]

        public bool HaveActionEnter
        {
            get { return _HaveActionEnter; }
            set { _HaveActionEnter = value; }
        }

        /// <summary>
        /// FieldEnterOrderNo is an int with no uniqueness or range check, so two items may carry
        /// the same number, and a new item has 0.
        /// </summary>
        int _FieldEnterOrderNo;
        [DataMember]

        public int FieldEnterOrderNo
        {
            get { return _FieldEnterOrderNo; }
            set { _FieldEnterOrderNo = value; }
        }

        string _FieldBondedElem;
        [DataMember]

        public string FieldBondedElem
        {
            get { return _FieldBondedElem; }
            set { _FieldBondedElem = value; }
        }

        bool _FieldEditable;
        [DataMember]

        public bool FieldEditable
        {
            get { return _FieldEditable; }
            set { _FieldEditable = value; }
        }

        /// <summary>
        /// FieldDelete is only stored; the class never removes itself or any data when it is true.
        /// </summary>
        bool _FieldDelete;
        [DataMember]

        public bool FieldDelete
        {
            get { return _FieldDelete; }
            set { _FieldDelete = value; }
        }

        bool _HaveActionF10;
        [DataMember]

        public bool HaveActionF10
        {
            get { return _HaveActionF10; }
            set { _HaveActionF10 = value; }
        }

        bool _GridMaster;
        [DataMember]

        public bool GridMaster
        {
            get { return _GridMaster; }
            set { _GridMaster = value; }
        }

        /// <summary>
        /// The property named Decimal holds an int, not a System.Decimal value; it has no range
        /// check, so negative values are kept as given.
        /// </summary>
        int _Decimal;
        [DataMember]

        public int Decimal
        {
            get { return _Decimal; }
            set { _Decimal = value; }
        }

        /// <summary>
        /// MobileViewIndex and MobileRowNumber are ints defaulting to 0, and they are not checked
        /// against each other or against the other position values.
        /// </summary>
        int _MobileViewIndex;
        [DataMember]

        public int MobileViewIndex
        {
            get { return _MobileViewIndex; }
            set { _MobileViewIndex = value; }
        }

       int _MobileRowNumber;
        [DataMember]

        public int MobileRowNumber
        {
            get { return _MobileRowNumber; }
            set { _MobileRowNumber = value; }
        }

        string _FieldPlaceHolder;
        [DataMember]

        public string FieldPlaceHolder
        {
            get { return _FieldPlaceHolder; }
            set { _FieldPlaceHolder = value; }
        }

        bool _FieldAutoHeight;
        [DataMember]

        public bool FieldAutoHeight
        {
            get { return _FieldAutoHeight; }
            set { _FieldAutoHeight = value; }
        }

        /// <summary>
        /// FieldTimeInterval is an int with no unit conversion here; the value assigned is the
        /// value serialized.
        /// </summary>
        int _FieldTimeInterval;
        [DataMember]

        public int FieldTimeInterval
        {
            get { return _FieldTimeInterval; }
            set { _FieldTimeInterval = value; }
        }

        /// <summary>
        /// FieldTempTable, like FieldAutoHeight above and every other flag in the class, is a bool
        /// defaulting to false.
        /// </summary>
        bool _FieldTempTable;
        [DataMember]

        public bool FieldTempTable
        {
            get { return _FieldTempTable; }
            set { _FieldTempTable = value; }
        }

        int _FieldBorderRadius;
        [DataMember]

        public int FieldBorderRadius
        {
            get { return _FieldBorderRadius; }
            set { _FieldBorderRadius = value; }
        }

        string _FieldTextFont;
        [DataMember]

        public string FieldTextFont
        {
            get { return _FieldTextFont; }
            set { _FieldTextFont = value; }
        }

        string _FieldBoxShadow;
        [DataMember]

        public string FieldBoxShadow
        {
            get { return _FieldBoxShadow; }
            set { _FieldBoxShadow = value; }
        }

        string _FieldCustomCss;
        [DataMember]

        public string FieldCustomCss
        {
            get { return _FieldCustomCss; }
            set { _FieldCustomCss = value; }
        }

        /// <summary>
        /// The auto-number prefix and the serial-number settings are all strings, including
        /// SerialNoCalc and SerialNoColumnType; the class neither generates numbers nor checks that
        /// the named column exists.
        /// </summary>
        string _AutoNumberPrefix;
        [DataMember]

        public string AutoNumberPrefix
        {
            get { return _AutoNumberPrefix; }
            set { _AutoNumberPrefix = value; }
        }

        string _SerialNoSerialNumber;
        [DataMember]

        public string SerialNoSerialNumber
        {
            get { return _SerialNoSerialNumber; }
            set { _SerialNoSerialNumber = value; }
        }

        string _SerialNoColumnName;
        [DataMember]

        public string SerialNoColumnName
        {
            get { return _SerialNoColumnName; }
            set { _SerialNoColumnName = value; }
        }

        string _SerialNoColumnType;
        [DataMember]

        public string SerialNoColumnType
        {
            get { return _SerialNoColumnType; }
            set { _SerialNoColumnType = value; }
        }

        string _SerialNoCalc;
        [DataMember]

        public string SerialNoCalc
        {
            get { return _SerialNoCalc; }
            set { _SerialNoCalc = value; }
        }
    }
}
