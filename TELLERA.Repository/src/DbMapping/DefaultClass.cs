/*
 * Element type for Repository instances that DbTools uses only for counts and commands.
 */
namespace TELLERA.Repository.DbMapping
{
    public class DefaultClass
    {
        public string Tellera { get; set; }
    }
}
