/*
 * A plain data class holding five string properties, TableName through Type, with no behavior.
 */
namespace TELLERA.Repository.DbMapping
{
    public class AlterColums
    {
        public string TableName { get; set; }
        public string Islem { get; set; }
        public string ColumnName { get; set; }
        public string ColumnType { get; set; }
        public string Type { get; set; }
    }
}
