/*
 * Maps the OCTOPOD_VIEWS table. It holds audit dates and users, a nullable ProjectID, the text
 * fields FormName, ItemName and ActionID (capped at 500 by DbMap) and the item content in
 * ItemData. ViewID is the identity primary key set up in DbMap. ItemDataStr is the one property
 * marked VisibleFalse, and it has no mapping entry.
 */
using TELLERA.Repository;
using TELLERA.Repository.Attributes;
using TELLERA.Repository.DbMapping;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Tellera.Manager.Service.Models.Designer
{
    [TableProperty(Name = "OCTOPOD_VIEWS", IsDbCreate = true)]
    public class OctopodViews
    {

        private int viewID;

        /// <summary>
        /// CreateDate and UpdateDate carry no NotUpdate mark here, unlike in OctopodFormsData and
        /// OctopodWebApi.
        /// </summary>
        private DateTime createDate;

        private DateTime updateDate;

        private int createUser;

        private int updateUser;

        /// <summary>
        /// Nullable, unlike ProjectID in OctopodFormsData or OctopodManagerChatsGroups, so a view
        /// row can carry no project at all. Callers must test HasValue rather than compare to 0.
        /// </summary>
        private int? projectID;

        private string formName;

        private string itemName;

        /// <summary>
        /// ActionID is a string, not an int like the other ID fields, and DbMap caps it at 500.
        /// </summary>
        private string actionID;

        /// <summary>
        /// ItemData and ItemDataStr are separate fields, and setting one leaves the other
        /// unchanged, so code that uses both has to keep them in step itself.
        /// </summary>
        private byte[] itemData;

        private string itemDataStr;



        /// <summary>
        /// Sql'deki Karşılığı Int veri tipindedir
        /// </summary>
        [PrimaryKey]
        [DataMember]
        public int ViewID
        {
            get
            {
                return this.viewID;
            }
            set
            {
                this.viewID = value;
            }
        }
        /// <summary>
        /// Sql'deki Karşılığı DateTime veri tipindedir
        /// </summary>
        [DataMember]
        public DateTime CreateDate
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
        /// <summary>
        /// Sql'deki Karşılığı DateTime veri tipindedir
        /// </summary>
        [DataMember]
        public DateTime UpdateDate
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
        /// <summary>
        /// Sql'deki Karşılığı Int veri tipindedir
        /// </summary>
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
        /// Sql'deki Karşılığı Int veri tipindedir
        /// </summary>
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
        /// <summary>
        /// Sql'deki Karşılığı Int veri tipindedir
        /// </summary>
        [DataMember]
        public int? ProjectID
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
        /// Sql'deki Karşılığı Text veri tipindedir
        /// </summary>
        [DataMember]
        public string FormName
        {
            get
            {
                return this.formName;
            }
            set
            {
                this.formName = value;
            }
        }
        /// <summary>
        /// Sql'deki Karşılığı Text veri tipindedir
        /// </summary>
        [DataMember]
        public string ItemName
        {
            get
            {
                return this.itemName;
            }
            set
            {
                this.itemName = value;
            }
        }
        /// <summary>
        /// Sql'deki Karşılığı Text veri tipindedir
        /// </summary>
        [DataMember]
        public string ActionID
        {
            get
            {
                return this.actionID;
            }
            set
            {
                this.actionID = value;
            }
        }
        /// <summary>
        /// Sql'deki Karşılığı Image veri tipindedir
        /// </summary>
        [DataMember]
        public byte[] ItemData
        {
            // Returns the stored array itself, so writes by a caller change this row's data.
            get
            {
                return this.itemData;
            }
            set
            {
                this.itemData = value;
            }
        }
        /// <summary>
        /// Sql'deki Karşılığı Text veri tipindedir
        /// </summary>
        [VisibleFalse]
        [DataMember]
        public string ItemDataStr
        {
            get
            {
                return this.itemDataStr;
            }
            set
            {
                this.itemDataStr = value;
            }
        }


        /// <summary>
        /// Sqlde Gerçekleştirilecek Olan Eşleştirme
        /// </summary>
        /// <returns>List<MapList></returns>
        static IList<MapList> DbMap()
        {
            // Five properties get explicit settings here, fewer only than the seven in
            // OctopodWebApi's DbMap.
            DbMapping<OctopodViews> db = new DbMapping<OctopodViews>();

            // ViewID gets the same identity, primary key and IsDbNull settings that each DbMap in
            // these models gives its key.
            db.AddDbMap(p => p.ViewID, new MapList() { IsPrimaryKey = true, IsDbNull = true, IsIdentity = true });
            db.AddDbMap(p => p.FormName, new MapList() { Length = 500 });
            db.AddDbMap(p => p.ItemName, new MapList() { Length = 500 });
            db.AddDbMap(p => p.ActionID, new MapList() { Length = 500 });
            // ItemData gets Length -1 rather than 500. ItemDataStr, the dates, the user fields and
            // ProjectID get no entry.
            db.AddDbMap(p => p.ItemData, new MapList() { Length = -1 });



            // Returns the mapping object's liste as built by the calls above.
            return db.liste;
        }
    }
}
