/*
 * Write operations that save, update or delete either from an entity object or from a raw SQL
 * string, each with a transaction flag and returning Result<int>.
 */
using TELLERA.Repository.Classes;

namespace TELLERA.Repository.Interfaces
{
    public interface IRepository
    {
        Result<int> Save(object entity, bool TransactionState, string dbname = "");
        Result<int> Save(string query, bool TransactionState);
        Result<int> Update(object entity, bool TransactionState);
        Result<int> Update(string query, bool TransactionState);
        Result<int> Delete(object entity, bool TransactionState);
        Result<int> Delete(string query, bool TransactionState);
    }
}
