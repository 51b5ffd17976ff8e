/*
 * Read operations for type T. GetAll and GetById return rows from a query and criteria, with
 * optional database, alias and parameters. GetByInt, GetByDouble and GetByString return a single
 * typed value. DbTools reads ResultList from GetAll and ResultInt from GetByInt.
 */
using System.Collections.Generic;
using TELLERA.Repository.Classes;

namespace TELLERA.Repository.Interfaces
{
    public interface IRepository<T>
    {
        Result<T> GetAll(string query, string criters, string dbname = "", string alias = "", Dictionary<string, object> paramlist = null);
        Result<T> GetAll();
        Result<T> GetAllSimple(string sqltex);
        Result<T> GetById(string query, string criters, int Top, bool TransactionState = true, Dictionary<string, object> paramlist = null);
        Result<int> GetByInt(string query, bool TransactionState, Dictionary<string, object> paramlist = null);
        Result<double> GetByDouble(string query, bool TransactionState, Dictionary<string, object> paramlist = null);
        Result<string> GetByString(string query, bool TransactionState, Dictionary<string, object> paramlist = null);
    }

 
}
