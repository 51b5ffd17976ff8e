/*
 * Maps the OCTOPOD_WEB_API table. It holds audit fields, an API name, a customer id, authorized
 * users, a user name and password pair, parameters and a query; all are strings except the ids and
 * dates. Some properties use full get/set bodies and the rest use expression-bodied accessors, and
 * both kinds read and write the private field with no checks. DbMap makes ApiID the identity key
 * and sets lengths for all six text properties.
 */
using TELLERA.Repository.Attributes;
using TELLERA.Repository.DbMapping;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Tellera.Manager.Service.Models.Designer
{
    /// <summary>
    /// DataContract is set but Serializable is not, unlike OctopodFormsData.
    /// </summary>
    [DataContract]
    [TableProperty(Name = "OCTOPOD_WEB_API", IsDbCreate = true)]
    public class OctopodWebApi
    {
        private int apiID;

        private System.DateTime createDate;

        private int createUser;

        private System.DateTime updateDate;

        private int updateUser;

        private string apiName;

        private int customerID;

        private string authorizedUsers;

        private string userName;

        private string userPsw;

        private string parameters;

        private string query;

        [DataMember]
        [PrimaryKey]
        public int ApiID
        {
            get
            {
                return this.apiID;
            }
            set
            {
                this.apiID = value;
            }
        }

        /// <summary>
        /// Only the creation pair is marked NotUpdate; UpdateDate and UpdateUser carry no such
        /// mark.
        /// </summary>
        [NotUpdate]
        [DataMember]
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
        public string ApiName { get => apiName; set => apiName = value; }

        [DataMember]
        public int CustomerID { get => customerID; set => customerID = value; }
        /// <summary>
        /// AuthorizedUsers is one string, so how it lists users is up to the code that fills it.
        /// </summary>
        [DataMember]
        public string AuthorizedUsers { get => authorizedUsers; set => authorizedUsers = value; }
        [DataMember]
        public string UserName { get => userName; set => userName = value; }
        [DataMember]
        public string UserPsw { get => userPsw; set => userPsw = value; }

        /// <summary>
        /// The property is named Params while its field is parameters, so DbMap and DataMember both
        /// refer to Params.
        /// </summary>
        [DataMember]
        public string Params { get => parameters; set => parameters = value; }

        [DataMember]
        public string Query { get => query; set => query = value; }

        /// <summary>
        /// Sqlde Gerçekleştirilecek Olan Eşleştirme
        /// </summary>
        /// <returns>List<MapList></returns>
        static IList<MapList> DbMap()
        {
            // Builds the column list from property expressions. A property with no AddDbMap call
            // here is left to the mapper's default settings.
            DbMapping<OctopodWebApi> db = new DbMapping<OctopodWebApi>();

            db.AddDbMap(p => p.ApiID, new MapList() { IsPrimaryKey = true, IsDbNull = true, IsIdentity = true });
            // ApiName, AuthorizedUsers, UserName and UserPsw are each capped at 250, half the 500
            // used by the chat and view models.
            db.AddDbMap(p => p.ApiName, new MapList() { Length = 250 });
            db.AddDbMap(p => p.AuthorizedUsers, new MapList() { Length = 250 });
            db.AddDbMap(p => p.UserName, new MapList() { Length = 250 });
            db.AddDbMap(p => p.UserPsw, new MapList() { Length = 250 });
            // Params and Query are the two properties given Length -1. CustomerID, the dates and
            // the user ids get no entry.
            db.AddDbMap(p => p.Params, new MapList() { Length = -1 });
            db.AddDbMap(p => p.Query, new MapList() { Length = -1 });

            return db.liste;
        }
    }
}
