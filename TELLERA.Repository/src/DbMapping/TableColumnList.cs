/*
 * Row shape for INFORMATION_SCHEMA.COLUMNS results: the column's name and its SQL data type.
 */
using System.Data.SqlClient;
using TELLERA.Repository.Attributes;
using TELLERA.Repository.Classes;
using TELLERA.Repository.DbMapping;

namespace TELLERA.Repository.DbMapping
{
    public class TableColumnList
    {
        public string COLUMN_NAME { get; set; }
        public string DATA_TYPE { get; set; }
    }

}
