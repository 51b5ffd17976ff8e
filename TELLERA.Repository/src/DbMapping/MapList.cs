/*
 * One column's settings from an entity's DbMap list, matched to properties by ColumnName.
 */
namespace TELLERA.Repository.DbMapping
{
    public class MapList
    {
        public string ColumnName { get; set; }
        public bool IsPrimaryKey { get; set; }
        public bool IsIdentity { get; set; }
        public int Length { get; set; }
        public bool IsDbNull { get; set; }
    }
}
