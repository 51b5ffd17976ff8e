/*
 * Runs a query object in one of four ways, with optional named parameters, and wraps the outcome
 * in a Result. The boolean flags are passed through to the implementation.
 */
using System.Collections.Generic;
using TELLERA.Repository.Classes;

namespace TELLERA.Repository.Interfaces
{
    public interface IDbProvider
    {
        Result<int> RunGetReader(object query, bool state, Dictionary<string, object> paramlist = null);
        Result<int> RunExecuteNonQuery(object query, bool cstate, Dictionary<string, object> paramlist = null);
        Result<int> RunExecuteScalar(object query, bool cstate, bool logyaz, Dictionary<string, object> paramlist = null);
        Result<string> RunExecuteScalarStr(object query, bool cstate, Dictionary<string, object> paramlist = null);
    }
}
