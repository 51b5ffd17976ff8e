// Stand-in for DevExpress.DataAccess's ObjectDataSource: DevExpress is not available on these
// machines. It only carries the data (a DataSet, DataTable or list) that MailService.cs hands to the
// XtraReport stand-in, which renders it.
namespace DevExpress.DataAccess.ObjectBinding
{
    public class ObjectDataSource
    {
        public object DataSource { get; set; }

        public string Name { get; set; }
    }
}
