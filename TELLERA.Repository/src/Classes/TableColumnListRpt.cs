/*
 * Two plain data classes holding only string properties: a column name with a data type, and
 * TabloNo, Name and Tip.
 */
namespace TELLERA.Repository.Classes
{
    public class TableColumnListRpt
    {
        public string COLUMN_NAME { get; set; }
        public string DATA_TYPE { get; set; }
    }

    public class TabloYeniAlanlarListesiRpt
    {
        public string TabloNo { get; set; }
        public string Name { get; set; }
        public string Tip { get; set; }
    }
}
