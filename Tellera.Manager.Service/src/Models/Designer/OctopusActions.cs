/*
 * A passive record of form-action settings that only moves between layers by serialization and has
 * no behavior of its own. Every property is a public auto-property marked DataMember, so
 * DataContractSerializer writes all of them, and the Serializable attribute lets binary formatters
 * copy the backing fields as well. Nothing validates or links the fields: numeric codes such as
 * ActionQueryType, ActionExtraType and ActionState are plain ints, and unset members stay null, 0
 * or false.
 */
using System;
using System.Runtime.Serialization;


namespace Tellera.Manager.Service.Models.Designer
{
    /// <summary>
    /// No DataMember here sets Name or Order, so DataContractSerializer emits elements named
    /// exactly as the properties and in alphabetical order; for example, ActionCalculate precedes
    /// ActionCheckConfirm and FormID follows every Action member.
    /// </summary>
    [Serializable]
    [DataContract]
    public class OctopusActions
    {
        [DataMember]
        public  string FormID { get; set; }
        [DataMember]
        public string ActionID { get; set; }
        [DataMember]
        public string ItemName { get; set; }
        [DataMember]
        public int ActionOrderNo { get; set; }
        [DataMember]
        public string Action { get; set; }
        [DataMember]
        public string ActionType { get; set; }
        [DataMember]
        public string ActionValueElem { get; set; }
        [DataMember]
        public string ActionQuery { get; set; }
        [DataMember]
        public int ActionQueryType { get; set; }
        /// <summary>
        /// Property names are the serialized element names. Renaming ActioOpenFormName or
        /// ActioListValueFiled would stop existing serialized data from filling these members, and
        /// they would silently stay null.
        /// </summary>
        [DataMember]
        public string ActioOpenFormName { get; set; }
        [DataMember]
        public string ActioListValueFiled { get; set; }
        [DataMember]
        public string ActionValidation { get; set; }
        [DataMember]
        public string ActionMinValue { get; set; }
        [DataMember]
        public string ActionMaxValue { get; set; }
        [DataMember]
        public string ActionCalculate { get; set; }
        [DataMember]
        public int ActionKeyCode { get; set; }
        [DataMember]
        public string ActionListHeader { get; set; }
        [DataMember]
        public string ActionCondition { get; set; }
        [DataMember]
        public string ActionPassiveElem { get; set; }
        [DataMember]
        public string ActionSubject { get; set; }
        /// <summary>
        /// ActionQuery and ActionQuery2 to ActionQuery6 are six independent strings rather than a
        /// collection, so adding a seventh means adding a new member here.
        /// </summary>
        [DataMember]
        public string ActionQuery2 { get; set; }
        [DataMember]
        public string ActionQuery3 { get; set; }
        [DataMember]
        public string ActionEditorValue { get; set; }
        [DataMember]
        public string ActionQuery4 { get; set; }
        [DataMember]
        public string ActionQuery5 { get; set; }
        [DataMember]
        public string ActionQuery6 { get; set; }
        /// <summary>
        /// Bool members such as this one read false when absent from serialized input, so an
        /// explicit false cannot be told apart from a value that was never sent.
        /// </summary>
        [DataMember]
        public bool ActionPrintPreview { get; set; }
        [DataMember]
        public string ActionFormElemName { get; set; }
        [DataMember]
        public string ActionFormElemName2 { get; set; }
        [DataMember]
        public string ActionMapping { get; set; }
        [DataMember]
        public int ActionFontSize { get; set; }
        [DataMember]
        public string CloseActionID { get; set; }
        [DataMember]
        public int ActionExtraType { get; set; }
        [DataMember]
        public string ActionExtraIDField { get; set; }
        [DataMember]
        public string ActionExtraFormTypeField { get; set; }
        [DataMember]
        public string ActionLinkText { get; set; }
        [DataMember]
        public int ActionState { get; set; }
        [DataMember]
        public bool ActionCheckConfirm { get; set; }
        [DataMember]
        public string ActionConfirmText { get; set; }
        [DataMember]
        public string ActionDescription { get; set; }
        [DataMember]
        public bool ActionOpeningSave { get; set; }
        [DataMember]
        public bool ActionOpeningDelete { get; set; }
        [DataMember]
        public bool ActionHideForm { get; set; }
        [DataMember]
        public string ActionConditionalRun { get; set; }
        [DataMember]
        public  string ActionColor { get; set; }
        [DataMember]
        public  string ActionFontStyle { get; set; }
        [DataMember]
        public string ButtonShortCutKey { get; set; }
        [DataMember]
        public string SerialNoSerialNumber { get; set; }
        [DataMember]
        public string SerialNoColumnName { get; set; }
        [DataMember]
        public string SerialNoColumnType { get; set; }
        [DataMember]
        public string SerialNoCalc { get; set; }
    }
}
